/*
 * Equipable item component plus a static database of equipable JSON keyed by item id.
 * LoadEquipableDb reads EquipableDb.json, or waits for StaticDataManager.OnDataReady if the file
 * isn't ready yet. LoadEquipableDbFromString fills masterEquippableJSONDict and passes each entry
 * to its LootItem. Init(LootItem) later looks up the item's entry to apply buf groups and
 * configure child StatWeapons. The static helpers map slots to types, classify items by their
 * "type" string and compare two items of one kind using stats read from their JSON.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


#region Helper Classes
public class EquipableJaltaria : Equipable
{
	/// <summary>
	/// Set by the first Init call so that later calls return at once.
	/// </summary>
	protected bool initialized = false;

	public EquipableType type;

	public Renderer meshPrefab;
	
	public bool mirrorMeshXScale;
	public bool mirrorMeshYScale;
	public bool mirrorMeshZScale;

	public Renderer offhandMeshPrefab;

	public bool mirrorOffHandMeshXScale;
	public bool mirrorOffHandMeshYScale;
	public bool mirrorOffHandMeshZScale;

	/// <summary>
	/// Handed over through SetMeshPrefabInstance. This component destroys it in OnDestroy.
	/// </summary>
	protected Renderer meshPrefabInstance;

	/// <summary>
	/// Handed over through SetOffhandMeshPrefabInstance and destroyed with this component, the same
	/// as the main mesh.
	/// </summary>
	protected Renderer offhandMeshPrefabInstance;

	public StatItemJaltaria Stats { get; protected set; }

	/// <summary>
	/// Needs Init to have found a StatItemJaltaria that holds a loot item.
	/// </summary>
	public int ItemID { get { return Stats.LootItem.id; } }
    /// <summary>
    /// A fixed count of 10 for all instances.
    /// </summary>
    public static int MaxSlots { get { return 10; } }


	/// <summary>
	/// Shared by every instance. Keys are the integer ids under "equipables", and the whole map is
	/// replaced on each load.
	/// </summary>
	public static Dictionary<int, JSONObject> masterEquippableJSONDict = new Dictionary<int, JSONObject>();
	public static JSONObject GetEquipableJSONById(int id)
	{
		JSONObject retVal = null;
		// TryGetValue leaves retVal null for an id that isn't loaded, so callers get null, never
		// an exception.
		masterEquippableJSONDict.TryGetValue(id, out retVal);
		return retVal;
	}

	public void SetMeshPrefabInstance(Renderer newMeshInstance)
	{
		this.meshPrefabInstance = newMeshInstance;
	}

	
	public void SetOffhandMeshPrefabInstance(Renderer newMeshInstance)
	{
		this.offhandMeshPrefabInstance = newMeshInstance;
	}

	
	protected virtual void OnDestroy()
    {
		if (meshPrefabInstance != null)
		{
			GameObject.Destroy(meshPrefabInstance.gameObject);
		}

		if (offhandMeshPrefabInstance != null)
		{
			GameObject.Destroy(offhandMeshPrefabInstance.gameObject);
		}
	}

	#region Public Methods
	/// <summary>
	/// Runs only once, so later calls are ignored even if they pass a different item. Buf groups
	/// are applied to this transform. Then each child StatWeapon, inactive ones included, reads the
	/// childStatWeapons entry whose key matches its GameObject name without instance artifacts,
	/// ignoring case.
	/// </summary>
	public void Init(LootItem item)
	{
		if (initialized)
		{
			return;
		}
		else
		{
			// The flag is set before any lookup. A call with a null item, or an id missing from
			// the database, still uses up the single Init.
			initialized = true;
		}
		Stats = GetComponent<StatItemJaltaria>();

		if (Stats != null)
		{
			// ItemID reads this loot item, so it works only after this assignment on an object
			// that has a StatItemJaltaria.
			Stats.LootItem = item;
		}

		if (item != null)
		{
			JSONObject equipableJSON = EquipableJaltaria.GetEquipableJSONById(item.id);

			if (equipableJSON != null)
			{
            
				JSONObject bufGroups = JsonUtils.FindKeyInJSON(equipableJSON, "bufGroups", JSONObject.Type.ARRAY);
            
				if (bufGroups != null)
				{
					BufGroupUtils.ApplyBufGroupsJSONArray(bufGroups, transform, false, false);
				}

				JSONObject childStatWeapons = JsonUtils.FindKeyInJSON(equipableJSON, "childStatWeapons", JSONObject.Type.OBJECT);
				if (childStatWeapons != null)
				{
					StatWeapon[] statWeapons = GetComponentsInChildren<StatWeapon>(true);

					for (int i = 0; i < statWeapons.Length; ++i)
					{
						JSONObject statWeaponJSON = JsonUtils.GetFieldWithoutCase(childStatWeapons, SceneUtils.RemoveInstanceArtifactsFromName(statWeapons[i].name));
						if (statWeaponJSON != null)
						{
							statWeapons[i].FromJSON(statWeaponJSON, false);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Jetpacks, accessories and abilities each accept two slots. Any other type, including
	/// ANNOUNCER_VOICE_PACK and NONE, returns false here; global slots go through
	/// CanEquipToGlobalSlot.
	/// </summary>
	public override bool CanEquipToSlot(int targetSlot)
	{
		switch (type)
		{
			case EquipableType.JETPACK:
			{
				return targetSlot == (int)EquipSlot.JETPACK || targetSlot == (int)EquipSlot.JETPACK_SUPER;
			}
            case EquipableType.WEAPON:
			{
				return targetSlot == (int)EquipSlot.WEAPON;
			}
            case EquipableType.ARMOR:
			{
				return targetSlot == (int)EquipSlot.ARMOR;
			}
            case EquipableType.CORE:
			{
				return targetSlot == (int)EquipSlot.CORE;
			}
            case EquipableType.ACCESSORY:
			{
				return targetSlot == (int)EquipSlot.ACCESSORY || targetSlot == (int)EquipSlot.ACCESSORY2;
			}
            case EquipableType.PET:
			{
				return targetSlot == (int)EquipSlot.PET;
			}
            case EquipableType.ABILITY:
			{
				return targetSlot == (int)EquipSlot.ABILITY1 || targetSlot == (int)EquipSlot.ABILITY2;
			}
                
		}
		return false;
	}


	public bool CanEquipToGlobalSlot(int targetSlot)
	{
		switch (type)
		{
			case EquipableType.ANNOUNCER_VOICE_PACK:
			{
				return targetSlot == (int)GlobalEquipSlot.ANNOUNCER_VOICE_PACK;
			}
		}
		return false;
	}

    override protected StatBase[] GetPossibleStatTargets(int equipSlot)
    {
        StatBase[] baseStat = base.GetPossibleStatTargets(equipSlot);
        
        // For the pet slot, the pet owner's stats are put in front of the base targets. For
        // example, base targets [A, B] become [ownerStats, A, B].
        if (equipSlot == (int)EquipSlot.PET)
        {
            PetController pet = GetComponent<PetController>();
            if (pet != null && pet.Owner != null)
            {
                StatBase[] temp = baseStat;
                baseStat = new StatBase[temp.Length + 1];
                Array.Copy(temp, 0, baseStat, 1, temp.Length);
                baseStat[0] = pet.Owner.Stats;
            }
        }

        return baseStat;
    }

	public static bool IsEquipSlotVisible(int slotIndex)
	{
		// Only the two jetpack slots are hidden. Every other index counts as visible, unknown ones
		// included.
		return !(slotIndex == (int)EquipSlot.JETPACK || slotIndex == (int)EquipSlot.JETPACK_SUPER);
	}

	/// <summary>
	/// This is the reverse of CanEquipToSlot. Any index not listed gives NONE.
	/// </summary>
	public static EquipableType GetEquipTypeForSlot(int slotIndex)
	{
		switch (slotIndex)
		{
			case (int)EquipSlot.JETPACK:
			case (int)EquipSlot.JETPACK_SUPER:
			{
				return EquipableType.JETPACK;
			}
			case (int)EquipSlot.WEAPON:
			{
				return EquipableType.WEAPON;
			}
			case (int)EquipSlot.ARMOR:
			{
				return EquipableType.ARMOR;
			}
			case (int)EquipSlot.CORE:
			{
				return EquipableType.CORE;
			}
			case (int)EquipSlot.ACCESSORY:
			case (int)EquipSlot.ACCESSORY2:
			{
				return EquipableType.ACCESSORY;
			}
			case (int)EquipSlot.PET:
			{
				return EquipableType.PET;
			}
			case (int)EquipSlot.ABILITY1:
			case (int)EquipSlot.ABILITY2:
			{	
				return EquipableType.ABILITY;
			}
		}

		return EquipableType.NONE;
	}
	#endregion
	#region Static Methods

	public static void LoadEquipableDb()
	{
		string equipableDBJSON = StaticDataManager.LoadDataFile("EquipableDb.json");
		if (equipableDBJSON != null)
		{
			LoadEquipableDbFromString(equipableDBJSON);
		}
		else
		{
			//This should never happen, but..
			StaticDataManager.OnDataReady -= LoadEquipableDbCallback;
			// The handler is removed before it is added, so repeated calls still leave exactly one
			// subscription.
			StaticDataManager.OnDataReady += LoadEquipableDbCallback;
		}
	}
	
	public static void LoadEquipableDbCallback()
	{
		// The handler unsubscribes first, so it runs only once. If the file is still missing, it
		// does not subscribe again and the database stays unloaded.
		StaticDataManager.OnDataReady -= LoadEquipableDbCallback;

		string equipableDBJSON = StaticDataManager.LoadDataFile("EquipableDb.json");
		if (equipableDBJSON != null)
		{
			LoadEquipableDbFromString(equipableDBJSON);
		}
	}

	public static void LoadEquipableDbFromString(string jsonData)
	{
		// Clearing first makes a reload replace every entry. Within one file, Add throws on an id
		// that appears twice.
		masterEquippableJSONDict.Clear();
		JSONObject jsonRoot = new JSONObject(jsonData, false);
		for (int iKey = 0; iKey < jsonRoot.list.Count; ++iKey)
		{
			// The top-level key is lowercased, so any casing of "equipables" matches. Inner keys
			// that don't parse as Int32 are skipped.
			string jsonKey = jsonRoot.keys[iKey].ToLower();
			JSONObject jsonValue = jsonRoot.list[iKey];
			if (jsonKey == "equipables")
			{
				if (jsonValue.type == JSONObject.Type.OBJECT)
				{
					for (int iEquipableKey = 0; iEquipableKey < jsonValue.list.Count; ++iEquipableKey)
					{
						int equippableKeyAsInt = 0;

						if (Int32.TryParse(jsonValue.keys[iEquipableKey], out equippableKeyAsInt))
						{
							JSONObject equippableAsJSONObject = jsonValue.list[iEquipableKey];
							masterEquippableJSONDict.Add(equippableKeyAsInt, equippableAsJSONObject);

							LootItem lootItem = LootItem.GetItemById(equippableKeyAsInt);
							// The entry is stored even when no LootItem has this id. Only the
							// parse into the item is skipped.
							if (lootItem != null)
							{
								lootItem.ParseEquipableJSON(equippableAsJSONObject);
							}
						}
						
					}
				}
			}
		}
		// The loaded flag is set even when the JSON had no "equipables" object.
		StaticDataManager.SetDataLoadedFlag("EquipableDb", true);
	}


	public static bool IsEquipableOfType(int itemId, EquipableType equipType)
	{
		JSONObject equipableJSON = GetEquipableJSONById(itemId);
		// The "type" string must match the enum name exactly, case included. A missing type reads
		// as empty and matches nothing.
		return (equipableJSON != null && JsonUtils.GetFieldStringFromJSON(equipableJSON, "type", string.Empty) == equipType.ToString());
	}

	public static bool IsEquipable(int itemId)
	{
		JSONObject equipableJSON = GetEquipableJSONById(itemId);
		// Any loaded entry whose type is not the literal "NONE" counts, including one with no
		// "type" field at all.
		return (equipableJSON != null && JsonUtils.GetFieldStringFromJSON(equipableJSON, "type", string.Empty) != EquipableType.NONE.ToString());
    }

	public static int CompareEquipables(int firstItemID, int secondItemID)
	{
        // Only the first item's type picks the comparer, and the second item's type is not
        // checked. A positive result means the first item scores higher. Jetpacks, pets, abilities
        // and accessories all compare as 0.
        if (IsEquipable(firstItemID) && IsEquipable(secondItemID))
        {
            if (IsEquipableOfType(firstItemID, EquipableType.WEAPON))
            {
                return CompareWeapons(firstItemID, secondItemID);
            }
            else if (IsEquipableOfType(firstItemID, EquipableType.ARMOR))
            {
                return CompareArmor(firstItemID, secondItemID);
            }
            else if (IsEquipableOfType(firstItemID, EquipableType.CORE))
            {
                return CompareCores(firstItemID, secondItemID);
            }
            else if (IsEquipableOfType(firstItemID, EquipableType.ACCESSORY))
            {
                return CompareAccesories(firstItemID, secondItemID);
            }
        }

        return 0;
    }

	/// <summary>
	/// Two-slot types map to their first slot, such as ABILITY1 for abilities. Announcer voice
	/// packs give NONE because they use a global slot.
	/// </summary>
	public static EquipSlot GuessSlotForEquipable(int itemID)
	{
        if (IsEquipable(itemID))
        {
            if (IsEquipableOfType(itemID, EquipableType.JETPACK))
            {
                return EquipSlot.JETPACK;
            }
            else if (IsEquipableOfType(itemID, EquipableType.WEAPON))
            {
				return EquipSlot.WEAPON;
            }
            else if (IsEquipableOfType(itemID, EquipableType.ARMOR))
            {
				return EquipSlot.ARMOR;
            }
            else if (IsEquipableOfType(itemID, EquipableType.CORE))
            {
				return EquipSlot.CORE;
            }
            else if (IsEquipableOfType(itemID, EquipableType.ACCESSORY))
            {
				return EquipSlot.ACCESSORY;
            }
            else if (IsEquipableOfType(itemID, EquipableType.PET))
            {
				return EquipSlot.PET;
            }
            else if (IsEquipableOfType(itemID, EquipableType.ABILITY))
            {
				return EquipSlot.ABILITY1;
            }
            else if (IsEquipableOfType(itemID, EquipableType.ANNOUNCER_VOICE_PACK))
            {
				return EquipSlot.NONE;
            }
        }

		return EquipSlot.NONE;
    }

    public static int CompareWeapons(int firstItemID, int secondItemID)
    {
        JSONObject firstEquipable = GetEquipableJSONById(firstItemID);
        JSONObject secondEquipable = GetEquipableJSONById(secondItemID);

        if (firstEquipable != null && secondEquipable != null)
        {
			int firstBaseDmg = JsonUtils.GetFieldIntFromJSON(firstEquipable, StatWeapon.damageLabel.name, 0);
			int secondBaseDmg = JsonUtils.GetFieldIntFromJSON(secondEquipable, StatWeapon.damageLabel.name, 0);

			int firstBonusCriticalHitsVal = 0;
			firstBonusCriticalHitsVal = JsonUtils.GetFieldIntFromJSON(firstEquipable, StatWeaponJaltaria.bonusCriticalHitsLabel.name, 0);

			int secondBonusCriticalHitsVal = 0;
			secondBonusCriticalHitsVal = JsonUtils.GetFieldIntFromJSON(secondEquipable, StatWeaponJaltaria.bonusCriticalHitsLabel.name, 0);

			// Effective damage is base damage × (1 + bonus critical hits). For example, 10 base
			// with 2 bonus gives 30, and 20 base with 0 bonus gives 20, so the result is 10.
			firstBaseDmg += firstBaseDmg * firstBonusCriticalHitsVal;
			secondBaseDmg += secondBaseDmg * secondBonusCriticalHitsVal;
            return (firstBaseDmg - secondBaseDmg);
        }

        return 0;
    }

	public static int GetStatIntValueFromEquipableJSON(JSONObject equipableJSON, string statName)
	{
		// Returns the "value" of the first buf, across all buf groups in order, whose "stat"
		// equals statName exactly. Returns 0 if no buf matches or there are no buf groups.
		JSONObject bufGroups = equipableJSON.GetField("bufGroups");
		if (bufGroups != null)
		{
			foreach (JSONObject bufGroup in bufGroups.list)
			{
				JSONObject bufList = bufGroup.GetField("bufs");
				if (bufList != null)
				{
					foreach (JSONObject buf in bufList.list)
					{
						string bufStat = JsonUtils.GetFieldStringFromJSON(buf, "stat", string.Empty);
						if (statName == bufStat)
						{
							int returnVal = JsonUtils.GetFieldIntFromJSON(buf, "value", 0);
							return returnVal;
						}
					}
				}
			}
		}
		return 0;
	}

    public static int CompareArmor(int firstItemID, int secondItemID)
    {
        JSONObject firstEquipable = GetEquipableJSONById(firstItemID);
        JSONObject secondEquipable = GetEquipableJSONById(secondItemID);

        if (firstEquipable != null && secondEquipable != null)
        {
			// Armor is ranked by physical protection. An item with no matching buf counts as 0.
			int firstArmorVal = GetStatIntValueFromEquipableJSON(firstEquipable, StatCharacter.protectionPhysicalLabel.name);
			int secondArmorVal = GetStatIntValueFromEquipableJSON(secondEquipable, StatCharacter.protectionPhysicalLabel.name);
            return (firstArmorVal - secondArmorVal);
        }

        return 0;
    }

    public static int CompareCores(int firstItemID, int secondItemID)
    {
        JSONObject firstEquipable = GetEquipableJSONById(firstItemID);
        JSONObject secondEquipable = GetEquipableJSONById(secondItemID);

        if (firstEquipable != null && secondEquipable != null)
        {
            // Cores are ranked by the max power their bufs grant.
            int firstCoreVal = GetStatIntValueFromEquipableJSON(firstEquipable, StatCharacter.maxPowerLabel.name);
            int secondCoreVal = GetStatIntValueFromEquipableJSON(secondEquipable, StatCharacter.maxPowerLabel.name);
            return (firstCoreVal - secondCoreVal);
        }

        return 0;
    }

    public static int CompareAccesories(int firstItemID, int secondItemID)
    {
        // Accessories always compare as equal.
        return 0;
    }

	public static EquipableType GetEquipTypeForItemID(int itemID) 
    {
		JSONObject equipableJSON = GetEquipableJSONById(itemID);
		if (equipableJSON != null)
		{
			string equipableTypeAsString = JsonUtils.GetFieldStringFromJSON(equipableJSON, "type", string.Empty);
			// The match is case-sensitive. JETPACK_SUPER folds into JETPACK and ACCESSORY2 into
			// ACCESSORY, and any other string gives NONE.
			switch (equipableTypeAsString) {
				case "JETPACK":
				case "JETPACK_SUPER":
					return EquipableType.JETPACK;
				case "WEAPON" :
						return EquipableType.WEAPON;
				case "ARMOR":
						return EquipableType.ARMOR;
				case "CORE":
						return EquipableType.CORE;
				case "ACCESSORY":
				case "ACCESSORY2":
						return EquipableType.ACCESSORY;
				case "PET":
						return EquipableType.PET;
				case "ABILITY":
						return EquipableType.ABILITY;
                case "ANNOUNCER_VOICE_PACK":
                        return EquipableType.ANNOUNCER_VOICE_PACK;
			}
		}
		return EquipableType.NONE;
	}

	public static bool IsUniqueItemType(int itemID)
	{
		EquipableType equipableType = GetEquipTypeForItemID(itemID);

		// Pets and announcer voice packs are the types treated as unique.
		return (equipableType == EquipableType.ANNOUNCER_VOICE_PACK || equipableType == EquipableType.PET);
	}
	#endregion
}
#endregion // Helper Classes
