/*
 * Extends LootIcon with glow images. They are shown in the item's rarity color when ShouldShowCTA
 * holds and hidden otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class LootIconGlow : LootIcon
{
	public Image[] glowImages;
	public Color commonGlowColor;

	public override void ApplyLootItem(LootItem _lootItem)
	{
		base.ApplyLootItem(_lootItem);

		if (lootItem != null && glowImages != null)
		{
			if (ShouldShowCTA(lootItem)) 
			{
				foreach (Image glowImage in glowImages)
				{
					glowImage.gameObject.SetActive(true);
					RarityColorizeImage(glowImage, lootItem);
					// A glow that got the common color is switched to commonGlowColor, so common,
					// unknown and unlisted rarities glow in that color.
					if(glowImage.color == commonRarityColor)
						glowImage.color = commonGlowColor;
				}
			}
			else
			{
				foreach (Image glowImage in glowImages)
				{
					glowImage.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// IsLootRare returns true for every item, so the result depends only on the item not being a
	/// component and being new for the account.
	/// </summary>
	public bool ShouldShowCTA(LootItem Item)
	{
		return (IsLootRare(Item) && Item.type != LootItem.ItemType.COMPONENT && AccountManager.Instance.ItemIsNew(Item.id));
	}

	public bool IsLootRare(LootItem Item)
	{
		return true;
	}

}
