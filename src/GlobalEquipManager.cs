using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//NOTE:: can share Equippables with players

public static class GlobalEquipManager
{
    /// <summary>
    /// Indexed by GlobalEquipSlot. Each slot holds the spawned instance, and EquippedIds holds its
    /// item id.
    /// </summary>
    public static EquipableJaltaria[] EquipSlots { get; private set; }
    public static int[] EquippedIds { get; private set; }
    private static readonly int[] DefaultEquippedIds;
    
    static GlobalEquipManager()
    {
        // One default per slot. The constructor indexes this by slot, so it needs at least COUNT
        // entries. -1 means the slot has no default.
        DefaultEquippedIds = new int[] { 400001 };
        isSpawningEquipment = false;
        EquipSlots = new EquipableJaltaria[(int)GlobalEquipSlot.COUNT];
        EquippedIds = new int[(int)GlobalEquipSlot.COUNT];

        for(GlobalEquipSlot slot = 0; slot < GlobalEquipSlot.COUNT; slot++)
        {
            EquipSlots[(int)slot] = null;
            EquippedIds[(int)slot] = DefaultEquippedIds[(int)slot];
        }
    }

    /// <summary>
    /// The slot index is not range-checked. Only the id is recorded here; SpawnEquipped creates the
    /// object.
    /// </summary>
    public static bool EquipItemToSlot(int itemID, int slot)
    {
        if (EquippedIds[slot] == itemID)
        {
            return true; // already equipped
        }

        // Need to check if they have enough inventory to equip the new item.
        // Compare inventory of new item to currentItem. Once less (subtract) would be 0, then fail.
        int invCount = AccountManager.Instance.GetInventoryQuantityByItemId(itemID);
        int currEquippedCount = GetEquippedCountForItemID(itemID);
        // An item can fill only as many slots as are owned. With 2 owned and 1 slot already
        // holding it, 2 > 1 allows it. With 2 slots holding it, it is refused.
        if (invCount > currEquippedCount)
        {
            StatItemJaltaria item = InventoryManager.GetItemById(itemID);
            if (item != null)
            {
                EquippedIds[slot] = itemID;
                return true;
            }
        }
        return false;
    }

    public static int GetEquippedCountForItemID(int itemID)
    {
        int count = 0;
        // Cycle through slots, count instances of itemID.
        foreach(int id in EquippedIds)
        {
            if (id == itemID)
            {
                count++;
            }
        }
        return count;
    }
    
    public static void Equip(EquipableJaltaria equipable, GlobalEquipSlot targetSlot)
    {
        int targetSlotIndex = (int)targetSlot;
        if (equipable.CanEquipToGlobalSlot(targetSlotIndex))
        {
            // The previous instance is unequipped but not destroyed here.
            if (EquipSlots[targetSlotIndex] != null)
            {
                EquipSlots[targetSlotIndex].Unequipped();
            }

            EquipSlots[targetSlotIndex] = equipable;
            EquippedIds[targetSlotIndex] = equipable.ItemID;
            equipable.Equipped(targetSlotIndex);
        }
    }

    public static void FromJSON(JSONObject json)
    {
        // Extra JSON entries are ignored. Slots past the end of the list keep their current ids.
        for (int i = 0; i < json.list.Count && i < (int)GlobalEquipSlot.COUNT; ++i)
        {
            EquippedIds[i] = (int)json.list[i].n;
        }

        for (GlobalEquipSlot i = 0; i < GlobalEquipSlot.COUNT; i++)
        {
            // A stored -1 falls back to the slot default unless that default is also -1.
            if (EquippedIds[(int)i] == -1 && DefaultEquippedIds[(int)i] != -1)
            {
                EquippedIds[(int)i] = DefaultEquippedIds[(int)i];
            }
        }
    }

    public static JSONObject ToJSON()
    {
        JSONObject outJson = new JSONObject(JSONObject.Type.ARRAY);

        // One entry per slot, in slot order, matching what FromJSON reads back.
        foreach (int id in EquippedIds)
        {
            outJson.Add(id);
        }

        return outJson;
    }
    
    private static bool isSpawningEquipment = false;

    public static IEnumerator SpawnEquipped()
    {
        // A call made while spawning is dropped, not queued.
        if (isSpawningEquipment) 
        {
            yield break; 
        }
        else
        {
            isSpawningEquipment = true;
        }

        DespawnEquipped();

        // Waits until either a menu or a game manager exists.
        while (MenuManager.Instance == null && GameManager.Instance == null)
        {
            yield return null;
        }

        // If player's don't necessarily have get one of the default equipped,
        // make sure to give them one.
        for(int i = 0; i < DefaultEquippedIds.Length; i++)
        {
            int id = DefaultEquippedIds[i];
            int invCount = AccountManager.Instance.GetInventoryQuantityByItemId(id);
            if (invCount <= 0)
            {
                StatItemJaltaria item = InventoryManager.GetItemById(id);
                // Grants one of each missing default item so the default slots can always be
                // filled.
                AccountManager.Instance.Inventory[item] = 1;
                // Don't save here - we'll handle it on menu closed.
            }
        }

        // Spawn character's equipped weapons
        // Refs:
        // CharacterJaltaria::EquipWeapon       - Fixes up model
        // CharacterJaltaria::SetUpEquipableFX  - Fixes up FX tied to various model bones

        // 1. Spawn the equippeds
        for (GlobalEquipSlot slot = 0; slot < GlobalEquipSlot.COUNT; slot++)
        {
            LootItem item = LootItem.GetItemById(EquippedIds[(int)slot]);
            if (item != null)
            {
                item.LoadResource();
                // Runs on AccountManager because a static class cannot start coroutines itself.
                yield return AccountManager.Instance.StartCoroutine(item.WaitForResource());

                if (item.prefabObj != null)
                {
                    GameObject spawned = (GameObject)GameObject.Instantiate(item.prefabObj);
                    EquipableJaltaria equipable = spawned.GetComponent<EquipableJaltaria>();
                    if (equipable != null)
                    {
                        equipable.Init(item);
                        Equip(equipable, slot);
                    }
                }
            }
        }
        isSpawningEquipment = false;
    }

    // A relaunch destroys AccountManager, which runs the spawn: one cut short is no longer going.
    public static void OnRelaunch()
    {
        isSpawningEquipment = false;
    }

    public static void DespawnEquipped()
    {
        foreach (Equipable equip in EquipSlots)
        {
            if (equip != null)
            {
                equip.Unequipped();
                GameObject.Destroy(equip.gameObject);
            }
        }
    }
}
