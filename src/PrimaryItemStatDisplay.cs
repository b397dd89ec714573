using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an item's main stat. Weapons show damage, armor shows physical protection, cores show max
/// power, and accessories show max health or shield. A marker shows whether the item beats the one
/// equipped in the same slot.
/// </summary>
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
		statIconImage.gameObject.SetActive(true);
		statValText.gameObject.SetActive(true);
		// Blueprints show the stats of the item they craft. A null result falls through to the
		// last branch and hides the display.
		if (statItemJaltaria.LootItem.type == LootItem.ItemType.BLUEPRINT)
		{
			statItemJaltaria = ToolTipComponent.GetBlueprintCraftedItem(statItemJaltaria);
		}

		if (statItemJaltaria != null && statItemJaltaria.LootItem.type == LootItem.ItemType.EQUIPABLE && EquipableJaltaria.IsEquipableOfType(statItemJaltaria.itemId, EquipableType.WEAPON))
		{
			string text = string.Empty;
			int num = 0;
			string text2 = "0";
			JSONObject equipableJSONById = EquipableJaltaria.GetEquipableJSONById(statItemJaltaria.itemId);
			if (equipableJSONById != null)
			{
				text = JsonUtils.GetFieldStringFromJSON(equipableJSONById, "damageClass", string.Empty);
				StatWeaponJaltaria.DamageClasses damageClasses = StatBase.ConvertStringToEnumType(text, StatWeaponJaltaria.DamageClasses.NONE);
				text = damageClasses.ToString();
				num = JsonUtils.GetFieldIntFromJSON(equipableJSONById, StatWeapon.damageLabel.name, 0);
				text2 = num.ToString();
				int num2 = 0;
				num2 = JsonUtils.GetFieldIntFromJSON(equipableJSONById, StatWeaponJaltaria.bonusCriticalHitsLabel.name, 0);
				// Bonus critical hits show as a multiplier one above the bonus. For example,
				// damage 40 with bonus 2 shows "40 x3" in yellow.
				if (num2 > 0)
				{
					text2 = text2 + " <color=#ffff00ff>x" + (num2 + 1) + "</color>";
				}
				// Comparison markers are only refreshed when the item's JSON is found.
				UpdateComparisonIndicators(statItemJaltaria, EquipSlot.WEAPON);
			}
			statIconImage.sprite = attackStatIcon;
			statValText.text = text2;
			// A value of zero or less hides the icon, the text and every comparison marker.
			StatIndicatorOffIfInvalid(num);
		}
		else if (statItemJaltaria != null && statItemJaltaria.LootItem.type == LootItem.ItemType.EQUIPABLE && EquipableJaltaria.IsEquipableOfType(statItemJaltaria.itemId, EquipableType.ARMOR))
		{
			int num3 = 0;
			string text3 = "0";
			JSONObject equipableJSONById2 = EquipableJaltaria.GetEquipableJSONById(statItemJaltaria.itemId);
			if (equipableJSONById2 != null)
			{
				JSONObject field = equipableJSONById2.GetField("bufGroups");
				if (field != null)
				{
					foreach (JSONObject item in field.list)
					{
						JSONObject field2 = item.GetField("bufs");
						if (field2 != null)
						{
							foreach (JSONObject item2 in field2.list)
							{
								if (StatCharacter.protectionPhysicalLabel.name == JsonUtils.GetFieldStringFromJSON(item2, "stat", string.Empty))
								{
									num3 = JsonUtils.GetFieldIntFromJSON(item2, "value", 0);
									text3 = num3.ToString();
									UpdateComparisonIndicators(statItemJaltaria, EquipSlot.ARMOR);
									// This break leaves only the inner loop, so a matching buf in
									// a later buf group overwrites the value.
									break;
								}
							}
						}
					}
				}
			}
			statIconImage.sprite = defenseStatIcon;
			statValText.text = text3;
			StatIndicatorOffIfInvalid(num3);
		}
		else if (statItemJaltaria != null && statItemJaltaria.LootItem.type == LootItem.ItemType.EQUIPABLE && EquipableJaltaria.IsEquipableOfType(statItemJaltaria.itemId, EquipableType.CORE))
		{
			int num4 = 0;
			string text4 = "0";
			JSONObject equipableJSONById3 = EquipableJaltaria.GetEquipableJSONById(statItemJaltaria.itemId);
			if (equipableJSONById3 != null)
			{
				JSONObject field3 = equipableJSONById3.GetField("bufGroups");
				if (field3 != null)
				{
					foreach (JSONObject item3 in field3.list)
					{
						JSONObject field4 = item3.GetField("bufs");
						if (field4 != null)
						{
							foreach (JSONObject item4 in field4.list)
							{
								if (StatCharacter.maxPowerLabel.name == JsonUtils.GetFieldStringFromJSON(item4, "stat", string.Empty))
								{
									num4 = JsonUtils.GetFieldIntFromJSON(item4, "value", 0);
									// The localization key is "stat_" plus the stat name, with
									// "Max Super" as the fallback text.
									text4 = "+" + num4 + " " + LocalizationManager.Instance.GetLocalizedString("stat_" + StatCharacter.maxPowerLabel.name, "Max Super");
									UpdateComparisonIndicators(statItemJaltaria, EquipSlot.CORE);
									break;
								}
							}
						}
					}
				}
			}
			statIconImage.sprite = boostStatIcon;
			statValText.text = text4;
			StatIndicatorOffIfInvalid(num4);
		}
		else if (statItemJaltaria != null && statItemJaltaria.LootItem.type == LootItem.ItemType.EQUIPABLE && EquipableJaltaria.IsEquipableOfType(statItemJaltaria.itemId, EquipableType.ACCESSORY))
		{
			int num5 = 0;
			string text5 = "0";
			JSONObject equipableJSONById4 = EquipableJaltaria.GetEquipableJSONById(statItemJaltaria.itemId);
			if (equipableJSONById4 != null)
			{
				JSONObject field5 = equipableJSONById4.GetField("bufGroups");
				if (field5 != null)
				{
					foreach (JSONObject item5 in field5.list)
					{
						JSONObject field6 = item5.GetField("bufs");
						if (field6 != null)
						{
							foreach (JSONObject item6 in field6.list)
							{
								// Within one buf list, the first buf that is either max health or
								// shield wins. Max health is tested before shield for each buf.
								if (StatCharacter.maxHealthLabel.name == JsonUtils.GetFieldStringFromJSON(item6, "stat", string.Empty))
								{
									num5 = JsonUtils.GetFieldIntFromJSON(item6, "value", 0);
									text5 = "+" + num5 + " " + LocalizationManager.Instance.GetLocalizedString("stat_" + StatCharacter.maxHealthLabel.name, "Max Health");
									break;
								}
								if (StatCharacterJaltaria.shieldLabel.name == JsonUtils.GetFieldStringFromJSON(item6, "stat", string.Empty))
								{
									num5 = JsonUtils.GetFieldIntFromJSON(item6, "value", 0);
									text5 = "+" + num5 + " " + LocalizationManager.Instance.GetLocalizedString("stat_" + StatCharacterJaltaria.shieldLabel.name, "Shield");
									break;
								}
							}
						}
					}
				}
			}
			// Unlike the other types, accessories refresh the comparison even when no health or
			// shield buf is found.
			UpdateComparisonIndicators(statItemJaltaria, EquipSlot.ACCESSORY);
			statIconImage.sprite = healthStatIcon;
			statValText.text = text5;
			StatIndicatorOffIfInvalid(num5);
		}
		else
		{
			// Items of any other type, and blueprints with no crafted item, hide the whole
			// display.
			StatIndicatorOffIfInvalid(0);
		}
	}

	/// <summary>
	/// Hides the stat and all markers for values of zero or less. It never re-shows them; Init does
	/// that.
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
	/// Does nothing unless all three markers are assigned. The default is "same". For equipables
	/// with a slot, the item is compared against the selected character's item in that slot: a
	/// positive result shows up, a negative one shows down.
	/// </summary>
	public void UpdateComparisonIndicators(StatItemJaltaria theItem, EquipSlot ContextSlot)
	{
		if (comparisonUpIndicator != null && comparisonDownIndicator != null && comparisonSameIndicator != null)
		{
			comparisonUpIndicator.gameObject.SetActive(false);
			comparisonDownIndicator.gameObject.SetActive(false);
			comparisonSameIndicator.gameObject.SetActive(true);
			if (EquipableJaltaria.IsEquipable(theItem.itemId) && ContextSlot != EquipSlot.NONE)
			{
				// EquippedIds is indexed by the EquipSlot value, so the enum order must match the
				// array layout.
				int num = CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)ContextSlot];
				int num2 = EquipableJaltaria.CompareEquipables(theItem.itemId, num);
				if (num2 > 0)
				{
					comparisonUpIndicator.gameObject.SetActive(true);
					comparisonDownIndicator.gameObject.SetActive(false);
					comparisonSameIndicator.gameObject.SetActive(false);
				}
				else if (num2 < 0)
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
