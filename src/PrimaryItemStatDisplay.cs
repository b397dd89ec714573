/*
 * Fills one stat slot for an item with its main number, icon and an up, down or same arrow against
 * the gear the selected character has equipped. Init picks a branch by equipable type. For weapons
 * it reads damage and critical bonus from the item's JSON. For armor, cores and accessories it
 * searches the bufs of each buf group for a matching stat. Each branch calls
 * StatIndicatorOffIfInvalid last, so a zero or negative value hides everything Init just showed.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrimaryItemStatDisplay : MonoBehaviour
{
	public Text statValText;

	public Image statIconImage;

	public Image comparisonUpIndicator;

	public Image comparisonDownIndicator;

	public Image comparisonSameIndicator;

	public Sprite attackStatIcon;

	public Sprite defenseStatIcon;

	public Sprite boostStatIcon;

	public Sprite healthStatIcon;

	public void Init(StatItemJaltaria _Item)
	{
		StatItemJaltaria statItemJaltaria = _Item;
		// Re-enables the icon and text, since an earlier call with a zero value may have hidden
		// them.
		statIconImage.gameObject.SetActive(true);
		statValText.gameObject.SetActive(true);
		// A blueprint is shown with the stats of the item it crafts. A null result fails every
		// branch below and falls to the final else, which hides the display.
		if (statItemJaltaria.LootItem.type == LootItem.ItemType.BLUEPRINT)
		{
			statItemJaltaria = ToolTipComponent.GetBlueprintCraftedItem(statItemJaltaria);
		}

		if (statItemJaltaria != null && statItemJaltaria.LootItem.type == LootItem.ItemType.EQUIPABLE && EquipableJaltaria.IsEquipableOfType(statItemJaltaria.itemId, EquipableType.WEAPON))
		{
			int damage = 0;
			string damageText = "0";
			JSONObject equipableJSONById = EquipableJaltaria.GetEquipableJSONById(statItemJaltaria.itemId);
			if (equipableJSONById != null)
			{
				// Missing fields read as 0, which later hides the slot.
				damage = JsonUtils.GetFieldIntFromJSON(equipableJSONById, StatWeapon.damageLabel.name, 0);
				damageText = damage.ToString();
				int bonusCriticalHits = JsonUtils.GetFieldIntFromJSON(equipableJSONById, StatWeaponJaltaria.bonusCriticalHitsLabel.name, 0);
				if (bonusCriticalHits > 0)
				{
					// The multiplier shown is the bonus plus one. For example, damage 12 with
					// bonusCriticalHits 2 gives "12 x3" with the multiplier in yellow.
					damageText = damageText + " <color=#ffff00ff>x" + (bonusCriticalHits + 1) + "</color>";
				}
				// Comparison arrows are updated only when the weapon's JSON was found; otherwise
				// they keep their previous state unless the value hides them.
				UpdateComparisonIndicators(statItemJaltaria, EquipSlot.WEAPON);
			}
			statIconImage.sprite = attackStatIcon;
			statValText.text = damageText;
			StatIndicatorOffIfInvalid(damage);
		}
		else if (statItemJaltaria != null && statItemJaltaria.LootItem.type == LootItem.ItemType.EQUIPABLE && EquipableJaltaria.IsEquipableOfType(statItemJaltaria.itemId, EquipableType.ARMOR))
		{
			int protection = 0;
			string protectionText = "0";
			JSONObject equipableJSONById = EquipableJaltaria.GetEquipableJSONById(statItemJaltaria.itemId);
			if (equipableJSONById != null)
			{
				JSONObject bufGroups = equipableJSONById.GetField("bufGroups");
				if (bufGroups != null)
				{
					// The break below leaves only the inner loop, so a matching buf in a later
					// group overwrites the value taken from an earlier group.
					foreach (JSONObject bufGroup in bufGroups.list)
					{
						JSONObject bufs = bufGroup.GetField("bufs");
						if (bufs != null)
						{
							foreach (JSONObject buf in bufs.list)
							{
								if (StatCharacter.protectionPhysicalLabel.name == JsonUtils.GetFieldStringFromJSON(buf, "stat", string.Empty))
								{
									protection = JsonUtils.GetFieldIntFromJSON(buf, "value", 0);
									protectionText = protection.ToString();
									UpdateComparisonIndicators(statItemJaltaria, EquipSlot.ARMOR);
									break;
								}
							}
						}
					}
				}
			}
			statIconImage.sprite = defenseStatIcon;
			statValText.text = protectionText;
			StatIndicatorOffIfInvalid(protection);
		}
		else if (statItemJaltaria != null && statItemJaltaria.LootItem.type == LootItem.ItemType.EQUIPABLE && EquipableJaltaria.IsEquipableOfType(statItemJaltaria.itemId, EquipableType.CORE))
		{
			int maxPower = 0;
			string maxPowerText = "0";
			JSONObject equipableJSONById = EquipableJaltaria.GetEquipableJSONById(statItemJaltaria.itemId);
			if (equipableJSONById != null)
			{
				JSONObject bufGroups = equipableJSONById.GetField("bufGroups");
				if (bufGroups != null)
				{
					foreach (JSONObject bufGroup in bufGroups.list)
					{
						JSONObject bufs = bufGroup.GetField("bufs");
						if (bufs != null)
						{
							foreach (JSONObject buf in bufs.list)
							{
								if (StatCharacter.maxPowerLabel.name == JsonUtils.GetFieldStringFromJSON(buf, "stat", string.Empty))
								{
									maxPower = JsonUtils.GetFieldIntFromJSON(buf, "value", 0);
									// Shown as "+value " plus the localized stat name, for example
									// "+20 Max Super" when the fallback text is used.
									maxPowerText = "+" + maxPower + " " + LocalizationManager.Instance.GetLocalizedString("stat_" + StatCharacter.maxPowerLabel.name, "Max Super");
									UpdateComparisonIndicators(statItemJaltaria, EquipSlot.CORE);
									break;
								}
							}
						}
					}
				}
			}
			statIconImage.sprite = boostStatIcon;
			statValText.text = maxPowerText;
			StatIndicatorOffIfInvalid(maxPower);
		}
		else if (statItemJaltaria != null && statItemJaltaria.LootItem.type == LootItem.ItemType.EQUIPABLE && EquipableJaltaria.IsEquipableOfType(statItemJaltaria.itemId, EquipableType.ACCESSORY))
		{
			int healthOrShield = 0;
			string healthOrShieldText = "0";
			JSONObject equipableJSONById = EquipableJaltaria.GetEquipableJSONById(statItemJaltaria.itemId);
			if (equipableJSONById != null)
			{
				JSONObject bufGroups = equipableJSONById.GetField("bufGroups");
				if (bufGroups != null)
				{
					foreach (JSONObject bufGroup in bufGroups.list)
					{
						JSONObject bufs = bufGroup.GetField("bufs");
						if (bufs != null)
						{
							foreach (JSONObject buf in bufs.list)
							{
								// Max health is tested before shield within each buf, and the
								// first buf matching either one ends the search of that group.
								if (StatCharacter.maxHealthLabel.name == JsonUtils.GetFieldStringFromJSON(buf, "stat", string.Empty))
								{
									healthOrShield = JsonUtils.GetFieldIntFromJSON(buf, "value", 0);
									healthOrShieldText = "+" + healthOrShield + " " + LocalizationManager.Instance.GetLocalizedString("stat_" + StatCharacter.maxHealthLabel.name, "Max Health");
									break;
								}
								if (StatCharacterJaltaria.shieldLabel.name == JsonUtils.GetFieldStringFromJSON(buf, "stat", string.Empty))
								{
									healthOrShield = JsonUtils.GetFieldIntFromJSON(buf, "value", 0);
									healthOrShieldText = "+" + healthOrShield + " " + LocalizationManager.Instance.GetLocalizedString("stat_" + StatCharacterJaltaria.shieldLabel.name, "Shield");
									break;
								}
							}
						}
					}
				}
			}
			// Unlike the other branches, the comparison here runs even when no health or shield
			// buf was found.
			UpdateComparisonIndicators(statItemJaltaria, EquipSlot.ACCESSORY);
			statIconImage.sprite = healthStatIcon;
			statValText.text = healthOrShieldText;
			StatIndicatorOffIfInvalid(healthOrShield);
		}
		else
		{
			// Non-equipable items, unknown types and null crafted items all end here with the
			// whole slot hidden.
			StatIndicatorOffIfInvalid(0);
		}
	}

	/// <summary>
	/// Only hides. A positive value leaves the current visibility unchanged, and Init re-enables
	/// the icon and text itself.
	/// </summary>
	public void StatIndicatorOffIfInvalid(int value)
	{
		if (value <= 0)
		{
			statIconImage.gameObject.SetActive(false);
			statValText.gameObject.SetActive(false);
			comparisonUpIndicator.gameObject.SetActive(false);
			comparisonDownIndicator.gameObject.SetActive(false);
			comparisonSameIndicator.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Defaults to the "same" arrow. It does nothing at all if any of the three arrow images is
	/// unassigned.
	/// </summary>
	public void UpdateComparisonIndicators(StatItemJaltaria theItem, EquipSlot ContextSlot)
	{
		if (comparisonUpIndicator != null && comparisonDownIndicator != null && comparisonSameIndicator != null)
		{
			comparisonUpIndicator.gameObject.SetActive(false);
			comparisonDownIndicator.gameObject.SetActive(false);
			comparisonSameIndicator.gameObject.SetActive(true);
			// For items that are not equipable, or for the NONE slot, the "same" arrow set above
			// stays.
			if (EquipableJaltaria.IsEquipable(theItem.itemId) && ContextSlot != EquipSlot.NONE)
			{
				// EquippedIds is indexed by the slot's integer value. A positive CompareEquipables
				// result shows up, a negative one shows down, and zero shows same.
				int equippedId = CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)ContextSlot];
				int comparison = EquipableJaltaria.CompareEquipables(theItem.itemId, equippedId);
				if (comparison > 0)
				{
					comparisonUpIndicator.gameObject.SetActive(true);
					comparisonDownIndicator.gameObject.SetActive(false);
					comparisonSameIndicator.gameObject.SetActive(false);
				}
				else if (comparison < 0)
				{
					comparisonUpIndicator.gameObject.SetActive(false);
					comparisonDownIndicator.gameObject.SetActive(true);
					comparisonSameIndicator.gameObject.SetActive(false);
				}
				else
				{
					comparisonUpIndicator.gameObject.SetActive(false);
					comparisonDownIndicator.gameObject.SetActive(false);
					comparisonSameIndicator.gameObject.SetActive(true);
				}
			}
		}
	}
}
