/*
 * Defines loot items, and each constructed item registers itself by id in a static master
 * dictionary that GetItemById reads. Items are built directly or through FromJSON, and ToJSON
 * writes back the same fields, with the icon color as an "r;g;b" string. Display helpers give
 * localized names and type labels, and CompareTo orders items for listing. Equipable stats are
 * filled from JSON by ParseEquipableJSON, which hands buf arrays to ParseStatsFromBufJSONs.
 * Prefabs load through a shared static queue that runs one coroutine at a time on
 * InventoryManager; OnRelaunch empties it, and WaitForResource lets callers wait for an item's
 * load to end.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LootItem : System.IComparable
{
    public enum ItemType
    {
        ITEM,
		ITEM_HIDDEN,
        COMPONENT,
        CARD,
        EQUIPABLE,
        MONEY,
        PREMIUM,
        XP,
        CLIENT_ITEM,
        BLUEPRINT,
        STAMINA,
        CONSUMABLE_XP,

        UNKNOWN,
        AMMO
    }

    public enum LootType {
        PET = 7
    }

    public enum Rarity {
        COMMON,
        UNCOMMON,
        RARE,
        EPIC,
        LEGENDARY,
        CURRENCY,

        UNKNOWN
    }

    /// <summary>
    /// Coarser grouping used for ordering: CompareTo sorts by this enum's declared order, so cards
    /// come first, then equipables, then blueprints, then everything else.
    /// </summary>
    public enum SortedItemType {
        CARD,
		EQUIPABLE,
		BLUEPRINT,
        OTHER
    }

    /// <summary>
    /// Filled by the constructor and keyed by id; a later item built with an id already present
    /// replaces the earlier one here.
    /// </summary>
    public static Dictionary<int, LootItem> masterItemDict = new Dictionary<int, LootItem>();
    /// <summary>
    /// Must be assigned before items are built, because the constructor resolves each icon once
    /// through GetItemIconByName; items created while this is null keep a null icon.
    /// </summary>
    public static Sprite[] masterItemIconList = null;
    
    /// <summary>
    /// Membership list read by IsConsumableType; adding a type here makes it count as consumable.
    /// </summary>
    public static ItemType[] consumableTypes = { ItemType.CONSUMABLE_XP };
    
    public string __name__;
    public string nameKey;
    public string descriptionKey;

    public int id;
    public string iconName;
    public Sprite icon;
    public Color iconColor;

    public ItemType type;
    public Rarity rarity;

    /// <summary>
    /// Maps a stat name to a signed amount; null until ParseEquipableJSON runs, which replaces any
    /// earlier set.
    /// </summary>
    public Dictionary<string, int> statValues;

    public string prefab;
    public GameObject prefabObj;

    public string recipeID;

    /// <summary>
    /// Non-null only while LoadResourceInternal awaits the bundle load; WaitForResource polls it.
    /// </summary>
    protected BundleLoader request = null;
    /// <summary>
    /// Items waiting for their prefab; the head of the list is the one whose load is running, so
    /// only one load runs at a time.
    /// </summary>
    protected static List<LootItem> loadResourceQueue = new List<LootItem>();

    public LootItem(string _name, int _id, ItemType _type, Rarity _rarity = Rarity.UNKNOWN, string _prefab = null, string _iconName = null, Color? _iconColor = null, string _nameKey=null, string _descriptionKey=null, string _recipeID=null) {
        __name__ = _name;
        nameKey = _nameKey;
        descriptionKey = _descriptionKey;
        recipeID = _recipeID;

        id = _id;
        type = _type;
        rarity = _rarity;

        prefab = _prefab;

        iconName = _iconName;
        icon = GetItemIconByName(_iconName);

        // With no color given the icon is left untinted white.
        if(_iconColor.HasValue) {
            iconColor = _iconColor.Value;
        } else {
            iconColor = Color.white;
        }

        masterItemDict[id] = this;

        EquipableJaltaria.GetEquipTypeForItemID(id);
    }

    /// <summary>
    /// Orders by SortedType, then by rarity descending, then by localized name. For an EPIC card
    /// against a COMMON card, EPIC(3).CompareTo(COMMON(0)) is positive, the negation makes it
    /// negative, and the epic card comes first. CURRENCY and UNKNOWN rank above LEGENDARY in the
    /// enum, so they sort ahead of it. Comparing with anything that is not a LootItem returns 0.
    /// </summary>
    int IComparable.CompareTo(System.Object obj) {
        int result = 0;

        if(obj is LootItem) {
            var otherItem = obj as LootItem;

            // First order by type - items that are the same type are the same display type
            result = SortedType.CompareTo(otherItem.SortedType);

            if(result == 0) {
                // If they *are* the same display type, order by rarity first
                result = rarity.CompareTo(otherItem.rarity) * -1;
            }

            if(result == 0) {
                // Uses the localized name, so the order of items with the same type and rarity can
                // change with language.
                result = name.CompareTo(otherItem.name);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns null for an id that no constructed item used.
    /// </summary>
    public static LootItem GetItemById(int id) {
        LootItem item = null;
        LootItem.masterItemDict.TryGetValue(id, out item);

        return item;
    }

    /// <summary>
    /// Linear scan for the first sprite whose name matches exactly; returns null when the icon list
    /// is not set or nothing matches.
    /// </summary>
    public static Sprite GetItemIconByName(string name) {
        Sprite icon = null;

        if(masterItemIconList != null) {

            foreach(var iconSprite in masterItemIconList) {
                if(iconSprite != null && iconSprite.name == name) {
                    icon = iconSprite;
                    break;
                }
            }
        }

        return icon;
    }
    
    public bool IsConsumableType()
    {
        foreach (ItemType consumableType in consumableTypes)
        {
            if (type == consumableType)
            {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Looks up nameKey with __name__ as the fallback, and uses __name__ as is when there is no
    /// LocalizationManager instance.
    /// </summary>
    public string name {
        get { return LocalizationManager.Instance != null ? LocalizationManager.Instance.GetLocalizedString(nameKey, __name__) : __name__; }
    }

    public SortedItemType SortedType {
        get {
            switch( type ) {
            case ItemType.EQUIPABLE:
                return SortedItemType.EQUIPABLE;

            case ItemType.BLUEPRINT:
                return SortedItemType.BLUEPRINT;

            case ItemType.CARD:
                return SortedItemType.CARD;

            default:
                return SortedItemType.OTHER;
            }
        }
    }

    /// <summary>
    /// Types without a case here, such as ITEM_HIDDEN, XP or AMMO, get an empty string; equipables
    /// get their slot label from GetEquipableTypeString.
    /// </summary>
    public string GetItemTypeString() {
        switch(type) {
        case LootItem.ItemType.ITEM:
            return LocalizationManager.Instance.GetLocalizedString("type_desc_item", "ITEM");

        case LootItem.ItemType.COMPONENT:
            return LocalizationManager.Instance.GetLocalizedString("type_desc_component", "COMPONENT");

        case LootItem.ItemType.CARD:
            return LocalizationManager.Instance.GetLocalizedString("type_desc_card", "CARD");

        case LootItem.ItemType.MONEY:
            return LocalizationManager.Instance.GetLocalizedString("type_desc_money", "GOLD");

        case LootItem.ItemType.PREMIUM:
            return LocalizationManager.Instance.GetLocalizedString("type_desc_premium", "GEMS");

        case LootItem.ItemType.BLUEPRINT:
            return LocalizationManager.Instance.GetLocalizedString("type_desc_blueprint", "BLUEPRINT");

        case LootItem.ItemType.STAMINA:
            return LocalizationManager.Instance.GetLocalizedString("type_desc_stamina", "ENERGY");

        case LootItem.ItemType.CONSUMABLE_XP:
            return LocalizationManager.Instance.GetLocalizedString("type_desc_consumable_xp", "CONSUMABLE XP");

        case LootItem.ItemType.EQUIPABLE:
            return GetEquipableTypeString();
        }

        return String.Empty;
    }

    /// <summary>
    /// Checks slots in a fixed order, jetpack first and pet last, and returns the first match, or
    /// an empty string when the id matches none.
    /// </summary>
    public string GetEquipableTypeString() {
        if(EquipableJaltaria.IsEquipableOfType(this.id, EquipableType.JETPACK)) {
            return LocalizationManager.Instance.GetLocalizedString("type_desc_equipable_jetpack", "JETPACK");
        }

        if(EquipableJaltaria.IsEquipableOfType(this.id, EquipableType.WEAPON)) {
            return LocalizationManager.Instance.GetLocalizedString("type_desc_equipable_weapon", "WEAPON");
        }

        if( EquipableJaltaria.IsEquipableOfType(this.id, EquipableType.ARMOR) ) {
            return LocalizationManager.Instance.GetLocalizedString("type_desc_equipable_armor", "ARMOR");
        }

        if( EquipableJaltaria.IsEquipableOfType(this.id, EquipableType.ACCESSORY) ) {
            return LocalizationManager.Instance.GetLocalizedString("type_desc_equipable_accessory", "ACCESSORY");
        }

        if( EquipableJaltaria.IsEquipableOfType(this.id, EquipableType.CORE) ) {
            return LocalizationManager.Instance.GetLocalizedString("type_desc_equipable_core", "CORE");
        }

        if( EquipableJaltaria.IsEquipableOfType(this.id, EquipableType.PET) ) {
            return LocalizationManager.Instance.GetLocalizedString("type_desc_equipable_pet", "PET");
        }

        return String.Empty;
    }

    /// <summary>
    /// Walks the JSON keys in order, matched case-insensitively. Each group in a "bufgroups" array
    /// hands its "bufs" array to ParseStatsFromBufJSONs, and a numeric "damage" value is truncated
    /// to int and stored under "damage".
    /// </summary>
    public void ParseEquipableJSON(JSONObject json) {
        statValues = new Dictionary<string, int>();

        for( var i = 0; i < json.list.Count; i++ ) {
            var key = json.keys[i].ToLower();
            var j = json.list[i];

            if( key == "bufgroups" && j.type == JSONObject.Type.ARRAY) {
                for( var g = 0; g < j.list.Count; g++ ) {
                    var groupJSON = JsonUtils.FindKeyInJSON( j[g], "bufs", JSONObject.Type.ARRAY );
                    if( groupJSON != null ) {
                        ParseStatsFromBufJSONs(groupJSON.list);
                    }
                }
            } else if( key == "damage" && j.type == JSONObject.Type.NUMBER) {
                statValues.Add("damage", (int)j.n);
            }
        }
    }

    /// <summary>
    /// Keeps only bufs whose classname is "bufint" (any case) and that have a stat, an op and a
    /// nonzero value; a buf missing any of these adds nothing. Subtract ops store the value
    /// negated, so value 5 with op "subtract" gives -5. A stat already present is logged as an
    /// error and its first value is kept.
    /// </summary>
    public void ParseStatsFromBufJSONs(List<JSONObject> bufs) {
        foreach( var bufJSON in bufs ) {
            string classname = null;
            string stat = null, op = null;
            int value = 0;

            //this may not work on generic buff types, i.e. custom classes we write on the Server.
            for( var i = 0; i < bufJSON.keys.Count; i++ ) {
                var key = bufJSON.keys[i].ToLower();
                var j = bufJSON.list[i];

                if( key == "classname" ) {
                    // Stops reading this buf's keys; classname then stays null, so the buf is
                    // skipped below even if stat and value were already read.
                    if( j.type != JSONObject.Type.STRING || j.str.ToLower() != "bufint" ) {
                        break;
                    }
                    classname = j.str;
                } else if( key == "stat" && j.type == JSONObject.Type.STRING ) {
                    stat = j.str;
                } else if( key == "op" && j.type == JSONObject.Type.STRING ) {
                    op = j.str.ToLower();
                } else if( key == "value" && j.type == JSONObject.Type.NUMBER ) {
                    value = (int)j.n;
                }
            }

            if( classname != null && stat != null && op != null && value != 0 ) {
                 var useNegative = (op == "subtract" || op == "subtract_managed");
                 if( statValues.ContainsKey(stat) ) {
                     Debug.LogError(string.Format("ERROR: Parsing EquipableDB for '{0}' ({1}), buf parsing, found duplicate stats on a single item, class {2}, stat {3}, op {4}, value {5}", __name__, id, classname, stat, op, value));
                 } else {
                     statValues[stat] = value * (useNegative ? -1 : 1);
                 }
            }
        }
    }

    // The loads run on InventoryManager, which a relaunch destroys: items it left queued would
    // hold up every later load.
    public static void OnRelaunch() {
        loadResourceQueue.Clear();
    }

    public void LoadResource() {
        // Skips items with no prefab, items already loaded and items already queued; and any while
        // there is no InventoryManager to run the loads (a relaunch destroyed it), since a queued
        // item would then hold up every later load.
        if( prefab != null && prefab.Length > 0 && prefabObj == null && !loadResourceQueue.Contains(this) && InventoryManager.Instance != null ) {
            loadResourceQueue.Add(this);
            // Only the item that makes the queue non-empty starts a coroutine; items queued later
            // wait for LoadResourceInternal to hand off to them.
            if( loadResourceQueue.Count == 1 ) {
                InventoryManager.Instance.StartCoroutine(LoadResourceInternal());
            }
        }
    }

    // assetbundle queue system - between that and this, items are loaded ONE AT A TIME to prevent fetching TONS of items from disk/network at once,
    // decompressing TONS of items as the game starts up (causing the app to freeze for a solid second or two, which can get even worse
    // when the app is much bigger or more bloated).
    protected IEnumerator LoadResourceInternal() {
        // Strips the folder part so only the file name is looked up in bundles:
        // "Items/Weapons/Sword", or the same with backslashes, becomes "Sword.prefab", and a name
        // with no separator just gets the extension.
        var charIndex = -1;
        for( var i = prefab.Length - 1; i >= 0; i-- ) {
            if( prefab[i] == '/' || prefab[i] == '\\' ) {
                charIndex = i;
                break;
            }
        }

        var prefabFileName = prefab;
        if( charIndex >= 0 ) {
            prefabFileName = prefabFileName.Substring(charIndex + 1);
        }
        prefabFileName += ".prefab";

        request = new BundleLoader();
        yield return InventoryManager.Instance.StartCoroutine(request.LoadAssetFromBundles( prefabFileName, 1f ));

        // If the load fails, prefabObj stays null, so a later LoadResource call can queue the item
        // again.
        if( request != null && request.asset != null ) {
            prefabObj = request.asset as GameObject;
        } else {
            Debug.LogWarning("Lost LoadAssetFromBundles request while loading resource " + prefab);
        }
        request = null;

        //continue processing load queue
        loadResourceQueue.Remove(this);
        // This item is removed before the next one starts, so the queue head is always the running
        // load; the foreach with break picks the first remaining item.
        if( loadResourceQueue.Count > 0 ) {
            foreach( var nextItem in loadResourceQueue ) {
                InventoryManager.Instance.StartCoroutine(nextItem.LoadResourceInternal());
                break;
            }
        }
    }

    /// <summary>
    /// Ends once the item is neither queued nor loading; it does not report whether the load
    /// succeeded, so callers check prefabObj.
    /// </summary>
    public IEnumerator WaitForResource() {
        while( request != null || loadResourceQueue.Contains(this) ) {
            yield return null;
        }
    }

    /// <summary>
    /// Items are equal when their ids match, in line with GetHashCode returning the id, so sets and
    /// dictionaries treat two instances with one id as one item.
    /// </summary>
    public override bool Equals(object obj) {
        if(obj is LootItem) {
            return this.id == (obj as LootItem).id;
        } else {
            return base.Equals(obj);
        }
    }

    public override int GetHashCode() {
        return id;
    }

    /// <summary>
    /// Writes the fields FromJSON reads back; the icon name comes from the resolved sprite when
    /// there is one, otherwise from iconName.
    /// </summary>
    public virtual JSONObject ToJSON() {
        JSONObject returnValue = new JSONObject(JSONObject.Type.OBJECT);

        returnValue.AddField("name", this.name);
        returnValue.AddField("id", id);
        returnValue.AddField("type", type.ToString());
        returnValue.AddField("rarity", rarity.ToString());
        returnValue.AddField("prefab", prefab);

        string iconNameOut = this.iconName;
        if(icon != null) {
            iconNameOut = icon.name;
        }

        returnValue.AddField("icon", iconNameOut);

        // Channels are scaled to 0-255 and truncated, and alpha is dropped: (1, 0.5, 0) gives
        // "255;127;0", which FromJSON reads back as about (1, 0.498, 0).
        string iconColorOut = (int)(iconColor.r * 255) + ";" + (int)(iconColor.g * 255) + ";" + (int)(iconColor.b * 255);
        returnValue.AddField("iconColor", iconColorOut);

        returnValue.AddField("nameKey", nameKey);
        returnValue.AddField("descKey", descriptionKey);
        returnValue.AddField("rcpID", recipeID);

        return returnValue;
    }

    /// <summary>
    /// Builds and registers an item, which is then reachable only through masterItemDict because
    /// the constructor stores it there. Enum.Parse throws when type or rarity is missing or is not
    /// a member name.
    /// </summary>
    public static void FromJSON(JSONObject lootItemJSON) {
        var name = JsonUtils.GetFieldStringFromJSON(lootItemJSON, "name", null);
        var id = JsonUtils.GetFieldIntFromJSON(lootItemJSON, "id", 0);
        var type = (LootItem.ItemType)Enum.Parse(typeof(LootItem.ItemType), JsonUtils.GetFieldStringFromJSON(lootItemJSON, "type", null));
        var rarity = (LootItem.Rarity)Enum.Parse(typeof(LootItem.Rarity), JsonUtils.GetFieldStringFromJSON(lootItemJSON, "rarity", null));
        var prefab = JsonUtils.GetFieldStringFromJSON(lootItemJSON, "prefab", null);
        var icon = JsonUtils.GetFieldStringFromJSON(lootItemJSON, "icon", null);

        var iconColor = Color.white;
        var iconColorOut = JsonUtils.GetFieldStringFromJSON(lootItemJSON, "iconColor", null);
        if(iconColorOut != null) {
            var splits = iconColorOut.Split(';');
            // Channels missing from the string or not parsing as numbers keep white's value of 1,
            // and alpha always stays 1.
            float value = 1;

            if(splits.Length > 0 && float.TryParse(splits[0], out value)) {
                iconColor.r = value / 255;
            }

            if(splits.Length > 1 && float.TryParse(splits[1], out value)) {
                iconColor.g = value / 255;
            }

            if(splits.Length > 2 && float.TryParse(splits[2], out value)) {
                iconColor.b = value / 255;
            }
        }

        var nameKey = JsonUtils.GetFieldStringFromJSON(lootItemJSON, "nameKey", null);
        var descKey = JsonUtils.GetFieldStringFromJSON(lootItemJSON, "descKey", null);
        var recipeID = JsonUtils.GetFieldStringFromJSON(lootItemJSON, "rcpID", null);

        var newItem = new LootItem(name,
                   id,
                   type,
                   rarity,
                   prefab,
                   icon,
                   iconColor,
                   nameKey,
                   descKey,
                   recipeID);
    }
}
