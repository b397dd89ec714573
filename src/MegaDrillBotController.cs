/*
 * Drill boss that picks random node sets, fires spike activators that each have their own
 * cooldown, and becomes enraged whenever health falls to enragedHealthThreshold of max. Entering
 * the enraged state activates the enrage manager, swaps the engine effect, sets the animator flag
 * and starts HandleEnrageFX. That coroutine eases gameplay time scale down, holds it, then eases
 * it back to 1, and OnDisable clears the scale if the coroutine is cut short. Armor buff groups
 * are checked again 0.1 seconds after each reset or health change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MegaDrillBotController : DrillBotController 
{
	[Header("Enrage Threshold -- BufGroupEnraged and BreakableController MUST Match")]
	public float enragedHealthThreshold = 0.35f;
	/// <summary>
	/// The gameplay time scale that HandleEnrageFX eases toward.
	/// </summary>
	public float enragedTimeScaleAmount = 0.25f;
	/// <summary>
	/// Time spent at the slowed scale, counted in unscaled seconds.
	/// </summary>
	public float enragedTimeScaleDuration = 2.0f;
	
	public VfxManager normalEngineFxPrefab;
	public VfxManager enragedEngineFxPrefab;

	/// <summary>
	/// The current pooled engine effect, replaced on each call to SpawnEngineFx.
	/// </summary>
	protected VfxManager engineFxInst;
	
	protected bool isEnraged = false;
	/// <summary>
	/// True while HandleEnrageFX runs, so OnDisable knows the time scale must be restored.
	/// </summary>
	protected bool rageFxActive = false;
	
	public GameObject armorAttachment;
	public BufGroup[] armorBufGroups;
	
	/// <summary>
	/// Seconds of cooldown left for each spike manager, by index. Init sizes this list to match the
	/// managers.
	/// </summary>
	protected List<float> activationManagerDelays = new List<float>();
	
	public override bool IsBoss { get { return true; } }
	
	public MegaDrillBotSpawnMetaData MySpawnMetaData { get { return spawnMetaData as MegaDrillBotSpawnMetaData; } }
	
	public override bool GoToNextNodeSetIndex()
	{
		// Any base node index can be picked. IsNodeSetIndexValid then reports whether it can be
		// used.
		nodeSetIndex = Random.Range(0, MySpawnMetaData.baseNodes.Length);
		
		return IsNodeSetIndexValid;
	}
	
	protected override void ResetRuntime()
	{
		base.ResetRuntime();
		
		Invoke("UpdateArmorBufGroups", 0.1f);
	}
	
	protected override void OnHealthChanged(int delta, int newValue, int maxValue)
	{
		base.OnHealthChanged(delta, newValue, maxValue);
		
		Invoke("UpdateArmorBufGroups", 0.1f);
	}
	
	protected void UpdateArmorBufGroups()
	{
		for (int i = 0; i < armorBufGroups.Length; i++)
		{
			if (armorBufGroups[i] != null)
			{
				// The armor must be active and its nearest NPCController parent must be this bot.
				// Otherwise every group is disabled.
				bool value = armorAttachment != null
					&& armorAttachment.activeInHierarchy
					&& armorAttachment.GetComponentInParent<NPCController>() == this;
				
				armorBufGroups[i].IsBufGroupEnabled = value;
			}
		}
	}
	
	public override void Init()
	{
		base.Init();		
		
		if (MySpawnMetaData != null)
		{
			// Pads the list to at least one entry per spike manager, then zeroes every entry so no
			// cooldown carries over from an earlier spawn.
			while (activationManagerDelays.Count < MySpawnMetaData.spikeActivationManagers.Length)
				activationManagerDelays.Add(0.0f);
			
			for (int i = 0; i < activationManagerDelays.Count; i++)
				activationManagerDelays[i] = 0.0f;
			
			isEnraged = false;
			animController.SetBool("IsEnraged", isEnraged);
			SpawnEngineFx(normalEngineFxPrefab);

		}
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		
		if (rageFxActive)
		{
			rageFxActive = false;
			// It is stopped by name because it was started by name. The time scale override is
			// cleared so the game does not stay slowed.
			StopCoroutine("HandleEnrageFX");
			
			TimeScaleManager.ClearTimeScale(TimeScaleGroup.GamePlay);
		}
	}
	
	public void TriggerSpikes(int min, int max)
	{
		// Random.Range with ints excludes the max, so adding 1 makes max reachable. For example, 1
		// and 5 give 1 to 5 picks.
		int target = Random.Range(min, max + 1);
		
		for (int i = 0; i < target; i++)
		{
			// choose a random target
			int choice = Random.Range(0, MySpawnMetaData.spikeActivationManagers.Length);
			
			// Picks can repeat or land on a manager that is still cooling down. Such picks are
			// skipped, so fewer spikes than the target may fire.
			if (activationManagerDelays[choice] <= 0.0f)
			{
				activationManagerDelays[choice] = 2.0f;
				
				// A random delay of up to 0.1 seconds staggers spikes that are picked in the same
				// call.
				StartCoroutine(ActivateSpikeDelayed(MySpawnMetaData.spikeActivationManagers[choice], Random.Range(0.0f, 0.1f)));
			}
		}		
	}
	
	protected IEnumerator ActivateSpikeDelayed(ActivationManager manager, float delay)
	{
		yield return new WaitForSeconds(delay);
		
		manager.Activate();
	}
	
	protected override void Update()
	{
		base.Update();
		
		// handle the engine FX
		bool previousEnraged = isEnraged;
			
		// The float casts avoid integer division. For example, 350 / 1000 = 0.35, which is at or
		// below 0.35, so the boss is enraged.
		isEnraged = ((float)Health/(float)MaxHealth <= enragedHealthThreshold);
					
		// Effects change only when the state flips, not on every frame.
		if (previousEnraged == false && isEnraged == true)
		{
			if (MySpawnMetaData.enrageActivationManager != null)
			{ 
				MySpawnMetaData.enrageActivationManager.Activate();
			}
		
			StartCoroutine("HandleEnrageFX");
			SpawnEngineFx(enragedEngineFxPrefab);
			animController.SetBool("IsEnraged", isEnraged);
		} 
		else if (previousEnraged == true && isEnraged == false)
		{
			if (MySpawnMetaData.enrageActivationManager != null)
			{ 
				MySpawnMetaData.enrageActivationManager.Deactivate();
			}
			
			SpawnEngineFx(normalEngineFxPrefab);
			animController.SetBool("IsEnraged", isEnraged);
        }

		// handle the individual spike delays
		for (int i = 0; i < activationManagerDelays.Count; i++)
		{
			// Counts down in scaled time. A value that drops below zero still reads as ready.
			if (activationManagerDelays[i] > 0.0f)
				activationManagerDelays[i] -= Time.deltaTime;
		}
	}	
	
	protected IEnumerator HandleEnrageFX()
	{
		rageFxActive = true;
		
		float targetTimeScale = enragedTimeScaleAmount;	
		float currentTimeScale = TimeScaleManager.GetTimeScale(TimeScaleGroup.GamePlay);
		
		while (targetTimeScale != currentTimeScale)
		{
			// Unscaled delta keeps the ramp at real-time speed during the slowdown. At 5 per
			// second, going from 1 to 0.25 takes 0.15 seconds.
			TimeScaleManager.SetTimeScale(Mathf.MoveTowards(currentTimeScale, targetTimeScale, Time.unscaledDeltaTime*5.0f), TimeScaleGroup.GamePlay);
			currentTimeScale = TimeScaleManager.GetTimeScale(TimeScaleGroup.GamePlay);
			yield return null;
		}
		
		// Holds for enragedTimeScaleDuration real seconds, whatever the current scale is.
		float timer = enragedTimeScaleDuration;
		
		while (timer > 0.0f)
		{
			timer -= Time.unscaledDeltaTime;
			yield return null;
		}
		
		targetTimeScale = 1.0f;
		
		while (targetTimeScale != currentTimeScale)
		{
			TimeScaleManager.SetTimeScale(Mathf.MoveTowards(currentTimeScale, targetTimeScale, Time.unscaledDeltaTime*5.0f), TimeScaleGroup.GamePlay);
			currentTimeScale = TimeScaleManager.GetTimeScale(TimeScaleGroup.GamePlay);
			yield return null;
		}
		
		TimeScaleManager.ClearTimeScale(TimeScaleGroup.GamePlay);
		
		rageFxActive = false;
	}
	
	protected void SpawnEngineFx(VfxManager engineFxPrefab)
	{
		// The previous effect is stopped and dropped first, so at most one engine effect is
		// tracked. A null prefab leaves none.
		if (engineFxInst != null)
		{
			engineFxInst.StopAllFx();
			engineFxInst = null;
		}
		
		if (engineFxPrefab != null)
		{
			Transform fxInst = FxPool.Spawn(engineFxPrefab.transform, Vector3.zero, new Quaternion());
			engineFxInst = fxInst.GetComponent<VfxManager>();
			engineFxInst.StartFx(0.0f, transform, FxPool);
		}
	}
}
