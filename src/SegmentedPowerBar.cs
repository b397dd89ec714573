/*
 * Draws a power stat as a row of UI segments, each a SegmentedPowerBarChild covering one slice of
 * the total, sized by the cost of the player's jetpack super. In play mode Start clears any placed
 * segments and waits for a player spawn. HookToStatEvents then finds the stat named by
 * powerStatName, subscribes to its value and max changes, and builds the row with UpdateLayout.
 * Value changes animate every segment toward the new value, while max changes rebuild the row and
 * snap to it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class SegmentedPowerBar : HUDElement
{
	//----------------------------------- Datamembers ---------------------------------//
	protected const	float				lerpTime = 0.15f;
	
	/// <summary>
	/// Segments in left-to-right order; each gets the same absolute power value, and its slider
	/// limits it to that segment's own minValue to maxValue range.
	/// </summary>
	protected		List
					<SegmentedPowerBarChild>children = new List
													<SegmentedPowerBarChild>();
	
	protected		StatCharacter		stats;
	protected		StatBase.
					StatIntValueWithMax	powerStat;
	
	protected		float				currentPowerValue = 50.0f;
	/// <summary>
	/// Power held by one full segment; HookToStatEvents replaces it with the super's cost, and both
	/// NumSegments and the layout divide by it.
	/// </summary>
	protected		float				superPowerCost = 30.0f;
	protected		float				maxPowerValue = 100.0f;
	
	public			Transform			layoutParent;
	public			int					gridSpacingOffset = 0;
	public			GameObject			segmentPrefab;
	public			string				powerStatName;
	
	//----------------------------------- Properties ----------------------------------//
	public int 		NumSegments				{ get { return Mathf.CeilToInt(maxPowerValue / superPowerCost); } }
	protected float MaxDisplayedPower		{ get { return superPowerCost * NumSegments; } }
	
	//----------------------------------- Methods -------------------------------------//
	
	//--------------------------------//
	protected override void	Start()
	{
		base.Start();
		
		if(Application.isPlaying)
		{
			DestroyAllChildren();
			if(GameManager.Instance != null)
			{
				GameManager.Instance.AddPlayerSpawnedCallback(OnPlayerSpawned);
			}
		}
	}

	//--------------------------------//
	protected override void	OnPlayerSpawned(PlayerController player)
	{
		StartCoroutine(HookToStatEvents(player, player.GetComponent<StatCharacter>(), 0));
		base.OnPlayerSpawned(player);
	}

	//--------------------------------//
	protected IEnumerator	HookToStatEvents(PlayerController player,
											StatCharacter playerStats, float lerpTime)
	{
		stats = playerStats;
		if(stats == null)
		{
			Debug.LogError(	"Player Controller is missing its StatCharacter component.");
			yield break;
		}
		
		// Polled once per frame: segment size comes from the super's power cost, so nothing can be
		// laid out before both exist.
		while(player.JetPackSuper == null || player.JetPackSuper.powerCost == null)
		{
			yield return null;
		}
		// The as-cast gives null when the named stat has no max value, which is reported below.
		powerStat = stats.GetIntStatValue(new StatBase.StatInfo(powerStatName, System.TypeCode.Object, false, 0f)) as StatBase.StatIntValueWithMax;
		
		if(powerStat == null)
		{
			Debug.LogError(	"Player StatCharacter component does not have " + 
							powerStatName + " for the bar controller to display.");
			yield break;
		}
		
		powerStat.OnStatChanged += 
			new StatBase.OnStatIntValueChangedHandler(HandlePowerChange);
		
		powerStat.MaxValue.OnStatChanged += 
			new StatBase.OnStatIntValueChangedHandler(HandleMaxPowerChange);
		
		// Set before UpdateLayout, since the segment count and widths are divided by it.
		superPowerCost = player.JetPackSuper.powerCost.IntValue;
		
		UpdateLayout(powerStat.MaxValue.IntValue);
		
		// HandlePowerChange checks the max and starts a lerp, which SnapToValue stops at once, so
		// the bar opens on the current value without animating.
		HandlePowerChange(0, powerStat.IntValue, powerStat.MaxValue.IntValue);
		SnapToValue(powerStat.IntValue);
	}
	
	//--------------------------------//
	private void	HandlePowerChange(int delta, int newValue, int maxValue)
	{
		//Max value shouldn't be zero
		if(maxValue <= 0)
		{
			Debug.LogError(	"SegmentedPowerBar controller received a max value of " +
							"zero for its monitored stat.");
			return;
		}

		//Mid-lerping could cause glitches between the different bars
		StopAllCoroutines();

		StartCoroutine(LerpToValue(newValue, lerpTime));
	}

	//--------------------------------//
	private void	HandleMaxPowerChange(int delta, int newValue, int maxValue)
	{
		UpdateLayout(powerStat.MaxValue.IntValue);
		
		HandlePowerChange(0, powerStat.IntValue, powerStat.MaxValue.IntValue);
		SnapToValue(powerStat.IntValue);
	}

	//--------------------------------//
	private IEnumerator	LerpToValue(float targetValue, float time)
	{
		if(children.Count > 0)
		{
			if(time > 0)
			{
				// All segments hold the same value, so the first one's value is the common
				// starting point.
				float startValue = children[0].value;
				float timer = 0.0f;
				while(timer < time)
				{
					yield return null;
					// Unscaled time keeps the animation running while the time scale is zero.
					timer += Time.unscaledDeltaTime;
					// Clamping makes the last step use timer / time = 1, so every segment ends
					// exactly on the target.
					if(timer > time)
					{
						timer = time;
					}
					for(int i = 0; i < children.Count; ++i)
					{
						children[i].SetValue(Mathf.Lerp(startValue, targetValue, timer / time));
					}
				}
			}
			else
			{
				for(int i = 0; i < children.Count; ++i)
				{
					children[i].SetValue(targetValue);
				}
			}
		}
	}
	
	//--------------------------------//
	private void	SnapToValue(float targetValue)
	{
		StopAllCoroutines();
		
		for(int i = 0; i < children.Count; ++i)
		{
			children[i].SetValue(targetValue);
		}
	}
	
	//--------------------------------//
	private void	UpdateLayout(float maxPower)
	{
		if(layoutParent == null)
			return;
		
		maxPowerValue = maxPower;
		
		if(Application.isPlaying)
		{
			DestroyAllChildren();
			
			if(segmentPrefab != null)
			{
				float minValue = 0;

				// NumSegments is Ceil(max / cost): a max of 100 with a cost of 30 gives Ceil(3.33)
				// = 4 segments.
				for(int i = 0; i < NumSegments; ++i)
				{
					SegmentedPowerBarChild child = 
										GameObject.Instantiate(segmentPrefab)
													.GetComponent
													<SegmentedPowerBarChild>();
					
					if(child != null)
					{
						children.Add(child);
						child.transform.SetParent(layoutParent, false);
						child.transform.localScale = Vector3.one;
						child.minValue = minValue;
						// Ranges are consecutive slices capped at the max: with 100 and 30 they
						// are 0 to 30, 30 to 60, 60 to 90 and 90 to 100.
						minValue = Mathf.Min(minValue + superPowerCost, maxPower);
						child.maxValue = minValue;
                        // A partial last segment, such as 90 to 100 with a cost of 30, never shows
                        // as filled.
                        child.CanBeFilled = (child.maxValue - child.minValue) >= superPowerCost;
						child.SetValue(currentPowerValue);
					}
				}
			}
		}
		else
		{
			// Edit mode gives existing children unit ranges and a value of half their count, so
			// with 4 children the value 2 fills the first two.
			children.Clear();
			for(int i = 0; i < layoutParent.transform.childCount; ++i)
			{
				SegmentedPowerBarChild child = 
									layoutParent.transform.GetChild(i)
												.GetComponent
												<SegmentedPowerBarChild>();

				if(child != null)
				{
					children.Add(child);
					child.minValue = i;
					child.maxValue = i + 1;
					child.SetValue(0.5f * layoutParent.transform.childCount);
				}
			}
		}
		
		if(children.Count > 0)
		{
			//Calculate offsets between the children.
			
			//Each child ~should be
			//a) Equal in size
			//b) Have a uniform space between each other
			RectTransform	layoutRectTrans = layoutParent.GetComponent<RectTransform>();
			
			// Subtracting the filled sprite's right border makes each segment overlap the previous
			// one's edge; a border of 10 with offset 0 gives -10.
			float spacingBetweenChildren = (-children[0].filledSprite.border.z) + gridSpacingOffset;
			float totalSpace = layoutRectTrans.sizeDelta.x - (Mathf.Abs(spacingBetweenChildren) * (children.Count - 1));
			
			float lastPower = maxPowerValue / superPowerCost;
			
			// With a parent 400 wide, spacing -10 and 4 segments, totalSpace is 400 - 30 = 370 and
			// one full segment is 370 / 3.33, about 111.
			float eachSpace = (totalSpace / lastPower);
			
			for(int i = 0; i < children.Count; ++i)
			{
				
				// lastPower drops by one per segment, so 3.33, 2.33 and 1.33 give full widths and
				// the last, 0.33, gives about 37.
				float width = eachSpace * ((lastPower < 1) ? lastPower : 1);
				lastPower--;
				
				RectTransform lastChildRectTrans = (i > 0)	?	children[i - 1]
													.
													GetComponent<RectTransform>()
														:	null;
				
				
				RectTransform childRectTrans = children[i].GetComponent<RectTransform>();
				childRectTrans.sizeDelta = new Vector2(width, layoutRectTrans.sizeDelta.y);
				
				if(lastChildRectTrans != null)
					childRectTrans.localPosition = new Vector3(
								lastChildRectTrans.localPosition.x + 
								lastChildRectTrans.sizeDelta.x + 
								spacingBetweenChildren, 0, 0);
				else
					childRectTrans.localPosition = Vector3.zero;
			}
		}
	}
	
	//--------------------------------//
	protected void	DestroyAllChildren()
	{
		children.Clear();
		
		for(int i = layoutParent.childCount - 1; i >= 0; --i)
		{
			if(GameManager.Instance != null)
			{
				GameManager.Instance
							.StartCoroutine(
								GameManager	.Instance
											.DisableAndDestroyGameObjectDelayed(
								layoutParent.GetChild(i).gameObject));
			}
			else
			{
				Debug.LogError("NO GAME MANAGER, CAN'T DESTORY CHILD!");
				Debug.Break();
			}
		}
		
		// Detaching empties layoutParent at once, so objects still waiting for destruction don't
		// stay among its children while new segments are added.
		layoutParent.DetachChildren();
	}
}
