/*
 * Renders a loot item as an icon. ApplySource or ApplyLootItem classifies the item, picks the
 * matching sprite config (or the Default one) and sets frame, background, mask and scale from it.
 * It then tints the frame by rarity and toggles a plus-one badge. Applying no item restores the
 * sprites and frame color captured in Awake. DisplayToolTip looks the item up in the inventory and
 * anchors its tooltip to the icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LootIcon : IconBase
{
	public enum LootIconSourceType
	{
		Default,
		Blueprint,
		Weapon,
		Armor,
		CharacterCard,
		Pet,
		Component,
		AnnouncerVoicePack
	}

	[Serializable]
	public class LootIconConfig
	{
		public LootIconSourceType type;
		public Sprite frame;
		public Sprite background;
		public Sprite mask;
		public float scale = 1.0f;
	}

	/// <summary>
	/// Configs are matched by their type field; an entry typed Default is the fallback for
	/// categories that have no entry of their own.
	/// </summary>
	public LootIconConfig[] configList = new LootIconConfig[1];

	public UnityEngine.UI.Image plusOneImage;

	protected LootItem lootItem;

	/// <summary>
	/// Reads the lootItem field rather than its argument, so ApplyLootItem assigns the field first.
	/// Checks run in order and the first match wins; an equipable that is not a weapon, armor, pet
	/// or voice pack falls through to Default.
	/// </summary>
	protected LootIconSourceType GetSourceType(LootItem _lootItem)
	{

		if (lootItem.type == LootItem.ItemType.BLUEPRINT)
		{
			return LootIconSourceType.Blueprint;
		}

		else if ((lootItem.type == LootItem.ItemType.EQUIPABLE) && EquipableJaltaria.IsEquipableOfType(lootItem.id, EquipableType.WEAPON))
		{
			return LootIconSourceType.Weapon;
		}

		else if ((lootItem.type == LootItem.ItemType.EQUIPABLE) && EquipableJaltaria.IsEquipableOfType(lootItem.id, EquipableType.ARMOR))
		{
			return LootIconSourceType.Armor;
		}

		else if ((lootItem.type == LootItem.ItemType.EQUIPABLE) && EquipableJaltaria.IsEquipableOfType(lootItem.id, EquipableType.PET))
		{
			return LootIconSourceType.Pet;
		}

		else if (lootItem.type == LootItem.ItemType.CARD)
		{
			return LootIconSourceType.CharacterCard;
		}

		else if (lootItem.type == LootItem.ItemType.COMPONENT)
		{
			return LootIconSourceType.Component;
		}
        else if ((lootItem.type == LootItem.ItemType.EQUIPABLE) && EquipableJaltaria.IsEquipableOfType(lootItem.id, EquipableType.ANNOUNCER_VOICE_PACK))
        {
            return LootIconSourceType.AnnouncerVoicePack;
        }

		return LootIconSourceType.Default;
	}

	/// <summary>
	/// Shows nothing, and leaves isTooltipDisplaying unchanged, when there is no tooltip manager,
	/// no item, or no inventory entry for the id; otherwise it anchors to rectOverride if given,
	/// else to this icon.
	/// </summary>
	public override void DisplayToolTip(RectTransform rectOverride = null)
	{
		if ( ToolTipManager.Instance != null && lootItem != null )
		{
			StatItemJaltaria statItem = InventoryManager.GetItemById( lootItem.id );
			if (statItem != null)
			{
			    isTooltipDisplaying = true;
				ToolTipManager.Instance.ShowToolTip( statItem, rectOverride == null ?  GetComponent<RectTransform>() : rectOverride );
			}
		}
	}

	public int ItemId
	{
		// Returns -1 when no item is applied.
		get { return (lootItem != null ? lootItem.id : -1); }
	}

	public UnityEngine.Color commonRarityColor = Color.white;
	public UnityEngine.Color uncommonRarityColor = Color.green;
	public UnityEngine.Color rareRarityColor = Color.blue;
	public UnityEngine.Color epicRarityColor = new Color(0.6f, 0.196f,0.8f); //Purple
	public UnityEngine.Color legendaryRarityColor = new Color(1,0.549f, 0f); //Orange
	public UnityEngine.Color currencyColor = Color.yellow;

	/// <summary>
	/// Awake captures these from the images so that applying a null item can restore the prefab's
	/// original look.
	/// </summary>
	private Color orgFrameColor;
	private Sprite orgFrameSprite;
	private Sprite orgBackgroundSprite;
	private Sprite orgMaskSprite;
	private Sprite orgIconSprite;

	public void Awake()
	{
		orgFrameColor = frameImage.color;
		orgFrameSprite = frameImage.sprite;
		orgBackgroundSprite = backgroundImage.sprite;
		orgMaskSprite = maskImage.sprite;
		orgIconSprite = iconImage.sprite;
	}

	protected override void ApplySource(object _source)
	{
		// Any source that is not a LootItem, including null, resets the icon to the defaults
		// captured in Awake.
		if (_source is LootItem)
		{
			//Have to do this because ApplyLootItem is virual
			lootItem = _source as LootItem;
		}
		else
		{
			lootItem = null;
		}

		ApplyLootItem(lootItem);
	}

	public virtual void ApplyLootItem(LootItem _lootItem)
	{
		lootItem = _lootItem;

		if (lootItem != null)
		{
			iconImage.sprite = lootItem.icon;
			iconImage.enabled = true;
			iconImage.color = lootItem.iconColor;

			LootIconSourceType sourceType = GetSourceType(lootItem);

			//Find our config
			LootIconConfig defaultConfig = null;
			LootIconConfig theConfig = null;

			// If the list holds duplicates, the last matching entry wins, both for the item's own
			// type and for Default.
			foreach (LootIconConfig config in configList)
			{
				if (config.type == sourceType)
				{
					theConfig = config;
				}

				if (config.type == LootIconSourceType.Default)
				{
					defaultConfig = config;
				}
			}

			// For example, a Component item, when only Default and Weapon configs exist, uses the
			// Default config.
			if (theConfig == null){
				theConfig = defaultConfig;
			}

			//NOTE: Hiding items with empty sprites and mask components
			// because mask shows a background image if it has no child graphics. 
			if (theConfig != null)
			{
				scaleParent.localScale = new Vector3(theConfig.scale, theConfig.scale,1);

				frameImage.sprite = theConfig.frame;
				// An image whose config sprite is null is disabled.
				frameImage.enabled = (frameImage.sprite != null);

				backgroundImage.sprite = theConfig.background;
				backgroundImage.enabled = (backgroundImage.sprite != null);

				maskImage.sprite = theConfig.mask;
				maskImage.enabled = (maskImage.sprite != null);

				// The Mask component follows the mask image's enabled state.
				Mask maskComponent = maskImage.GetComponent<Mask>();
				if (maskComponent != null)
				{
					maskComponent.enabled = maskImage.enabled;
				}
				
				RarityColorizeImage(frameImage, lootItem);
				IsPlusOneItem(lootItem, sourceType);
			}
			else
			{
				// With neither a matching nor a default config, frame, background and mask are
				// hidden and scale resets to one. The icon sprite stays visible, and no rarity
				// tint or badge is applied.
				scaleParent.localScale = Vector3.one;
				frameImage.enabled = false;
				backgroundImage.enabled  = false;
				maskImage.enabled = false;

				Mask maskComponent = maskImage.GetComponent<Mask>();
				if (maskComponent != null)
				{
					maskComponent.enabled = false;
				}
			}
		}
		else
		{
			frameImage.color = orgFrameColor;

			frameImage.sprite = orgFrameSprite;
			frameImage.enabled = (frameImage.sprite != null);

			backgroundImage.sprite = orgBackgroundSprite;
			backgroundImage.enabled = (backgroundImage.sprite != null);

			maskImage.sprite = orgMaskSprite;
			maskImage.enabled = (maskImage.sprite != null);

			iconImage.sprite = orgIconSprite;
			iconImage.enabled = (iconImage.sprite != null);

			if(plusOneImage)
			{
				plusOneImage.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Common, unknown and any rarity not listed here all use the common color.
	/// </summary>
	public void RarityColorizeImage(Image img, LootItem loot)
	{
		switch(loot.rarity)
		{
			case LootItem.Rarity.UNCOMMON:
				img.color = uncommonRarityColor;
				break;

			case LootItem.Rarity.RARE:
				img.color = rareRarityColor;
				break;

			case LootItem.Rarity.EPIC:
				img.color = epicRarityColor;
				break;

			case LootItem.Rarity.LEGENDARY:
				img.color = legendaryRarityColor;
				break;

			case LootItem.Rarity.CURRENCY:
				img.color = currencyColor;
				break;

			case LootItem.Rarity.COMMON:
			case LootItem.Rarity.UNKNOWN:
			default:
				img.color = commonRarityColor;
				break;
		}
	}

	/// <summary>
	/// A blueprint shows the badge when any product of its recipe has a prefab name ending in _1;
	/// if the recipe is not found, the badge keeps its previous state. Any other item checks its
	/// own prefab name.
	/// </summary>
	public void IsPlusOneItem(LootItem loot, LootIconSourceType type)
	{
		if(plusOneImage)
		{
			if( type == LootIconSourceType.Blueprint )
			{
				RecipeRecord recipe = Crafter.GetRecipeByID(loot.recipeID);
				if(recipe != null ) 
				{
					bool plusOne = false;
					foreach(KeyValuePair<int, int> product in recipe.products)
					{
						LootItem item2 = LootItem.GetItemById(product.Key);
						if(item2 != null)
						{
							// The |= keeps the flag true once any product matches; products with
							// no loot item are skipped.
							plusOne |= item2.prefab.EndsWith("_1");
						}
					}
					plusOneImage.gameObject.SetActive(plusOne);
				}
			}
			else
			{
				plusOneImage.gameObject.SetActive(loot.prefab.EndsWith("_1"));
			}
		}
	}
} //end class
