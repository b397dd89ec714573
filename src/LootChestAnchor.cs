/*
 * HUD anchor for collected loot. The first instance to reach Awake becomes the static Instance,
 * and LootAcquired restarts its animation and shows how many SavedLoot entries there are.
 */
using UnityEngine;
using UnityEngine.UI;

public class LootChestAnchor : HUDElement
{
	private static LootChestAnchor instance;
	public static LootChestAnchor Instance {get {return instance;} set {instance = value;}}

	public Text lootCounter;

	void Awake()
	{
		if (instance==null)
		{
			instance=this;
		}
		
		if (lootCounter!=null)
		{
			lootCounter.text = "0";
		}
	}
	
	void OnDestroy()
	{
		if (instance==this)
		{
			instance=null;
		}
	}
	
	public void LootAcquired()
	{
		GetComponent<Animation>().Rewind();
		GetComponent<Animation>().Play();
		
		if (lootCounter!=null)
		{
			int numLoot = 0;
			
			foreach (var loot in LootManager.Instance.SavedLoot)
			{
				// Entries with these three item ids are not counted. The count is one per result,
				// not one per unit.
				if (loot.itemId != 1 &&
					loot.itemId != 1001 &&
					loot.itemId != 1501)
				{
					++numLoot;
				}
			}
			
			lootCounter.text = numLoot.ToString();
		}
	}
}
