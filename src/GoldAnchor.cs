using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI HUD element that shows the player how much gold they gained/have collected.
/// </summary>
public class GoldAnchor : HUDElement
{
	/// <summary>
	/// A reference to the gold counter text box. 
	/// </summary>
	public Text goldCounter;

	private static GoldAnchor instance = null;
	/// <summary>
	/// Gets or sets the instance.
	/// </summary>
	/// <value>The instance.</value>
	public static GoldAnchor Instance
	{
		get { return instance; }
		set { instance = value; }
	}

	/// <summary>
	/// On awake, store the static instance ref if not set.
	/// </summary>
	private void Awake()
	{
		// The first instance wins. Later ones do not replace it, and OnDestroy clears the static
		// only for its owner.
		if (instance == null)
		{
			instance = this;
		}

		// make sure to init the gold text.
		if(goldCounter != null)
			goldCounter.text = "0";
	}

	/// <summary>
	/// Destroy this instance.
	/// </summary>
	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Replays the anchor animation and updates the gold counter from the saved loot.
	/// </summary>
	public void LootAcquired()
	{
		// Rewind before Play restarts the animation even when it is mid-play.
		GetComponent<Animation>().Rewind();
		GetComponent<Animation>().Play();

		// update the gold display
		if (goldCounter != null)
		{
			int total = 0;
			// The total is recomputed from all saved loot each time, counting only entries with
			// itemId 1001.
			foreach (LootTable.LootResult l in LootManager.Instance.SavedLoot)
			{
				if (l.itemId == 1001)
				{
					total += l.count;
				}
			}
			goldCounter.text = total.ToString();
		}
    }
}
