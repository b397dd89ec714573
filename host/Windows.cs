using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
	// The window and widget prefabs of the UI: for each entry of WindowSet.json and WidgetSet.json,
	// a blank Resources placeholder carrying the class its path ends with (Windows/MenuMapUI carries
	// MenuMapUI), its inspector references filled with blank children, and each list's row prefab
	// carrying the row class the list casts its rows to (with the image and rect a row's code gets),
	// and the parts of host/WindowParts.cs. No layout, no art.
	public static class Windows
	{
		// Lists whose row class is not named "<list>Item" (the class their InitListEntry casts to).
		static readonly Dictionary<string, string> RowClasses = new Dictionary<string, string> {
			{ "FriendsList", "FriendListUserEntryListItem" },
			{ "AlternateLeaderboardRewardsList", "LeaderboardRewardsListItem" },
			{ "BotPreviewList", "BotListItem" },
			{ "DetailedStatsList", "DetailedStatListItem" },
			{ "LootList", "InventoryListItem" },
			{ "TypeFilteredItemList", "InventoryListItem" },
			{ "ScalingLootList", "ScalingInventoryListItem" },
			{ "GemPackageList", "GemStoreListItem" },
			{ "LootDropSourcesList", "LootDropSourcesListEntry" },
			{ "InventorySimpleList", "StatItemListItem" },
			{ "ItemNavigationChainList", "StatItemListItem" },
			{ "LootPreviewList", "StatItemListItem" },
			{ "PetInventoryList", "StatItemListItem" },
			{ "VoicePackList", "StatItemListItem" },
		};

		public static void Dress()
		{
			Dress("WindowSet", typeof(BaseWindow));
			Dress("WidgetSet", typeof(BaseWidget));
		}

		static void Dress(string setName, Type baseType)
		{
			TextAsset set = Resources.Load<TextAsset>(setName);
			if (set == null) {
				return;
			}
			JSONObject entries = new JSONObject(set.text, false);
			MethodInfo prefab = typeof(Placeholders).GetMethod("Prefab");
			foreach (JSONObject entry in entries.list) {
				string path = entry.str;
				Type type = baseType.Assembly.GetType(path.Substring(path.LastIndexOf('/') + 1));
				if (type == null || !baseType.IsAssignableFrom(type)) {
					Debug.LogError("Host.Windows: no " + baseType.Name + " class for " + path);
					continue;
				}
				// A window's panels hold lists and their own parts: one level deeper than a prefab's.
				Placeholders.Fill((Component)Resources.Load(path, type), true, 3);
				Parts((Component)prefab.MakeGenericMethod(type).Invoke(null, new object[] { path }));
			}
		}

		// What a placeholder's components hold beyond their references: their parts
		// (host/WindowParts.cs), the row prefabs of their lists and their icon prefabs' classes.
		public static void Parts(Component c)
		{
			foreach (MonoBehaviour mb in c.GetComponentsInChildren<MonoBehaviour>(true)) {
				WindowParts.Dress(mb);
			}
			foreach (ListBase list in c.GetComponentsInChildren<ListBase>(true)) {
				DressRows(list);
			}
			foreach (MonoBehaviour mb in c.GetComponentsInChildren<MonoBehaviour>(true)) {
				DressIcons(mb);
			}
		}

		// An icon prefab reference ("lootIconPrefab", "singleCharacterIconPrefab") gets the icon
		// class its instances are asked for (LootIcon, CharacterIcon).
		static void DressIcons(MonoBehaviour owner)
		{
			for (Type t = owner.GetType(); t != null && t.Assembly == typeof(ListBase).Assembly; t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
					GameObject prefab = f.FieldType == typeof(GameObject) ? f.GetValue(owner) as GameObject : null;
					if (prefab == null || !f.Name.EndsWith("IconPrefab") || prefab.GetComponent<IconBase>() != null) {
						continue;
					}
					string words = f.Name.Substring(0, f.Name.Length - "IconPrefab".Length);
					for (int i = 0; i < words.Length; i++) {
						Type icon = i > 0 && !char.IsUpper(words[i]) ? null : t.Assembly.GetType(char.ToUpper(words[i]) + words.Substring(i + 1) + "Icon");
						if (icon != null && typeof(IconBase).IsAssignableFrom(icon)) {
							Placeholders.Add(prefab, icon);
							Placeholders.Fill(prefab, true);
							break;
						}
					}
				}
			}
		}

		static void DressRows(ListBase list)
		{
			if (list.listItemPrefab != null && list.listItemPrefab.GetType() != typeof(ListItemBase)) {
				return;
			}
			string name;
			if (!RowClasses.TryGetValue(list.GetType().Name, out name)) {
				name = list.GetType().Name + "Item";
			}
			Type row = typeof(ListBase).Assembly.GetType(name);
			if (row == null || !typeof(ListItemBase).IsAssignableFrom(row)) {
				return;
			}
			GameObject go = EngineHost.CreateAsset(name);
			go.transform.SetParent(list.transform, false);
			go.AddComponent<UnityEngine.UI.Image>();
			list.listItemPrefab = (ListItemBase)Placeholders.Add(go, row);
			Placeholders.Fill(go, true);
			foreach (ListBase inner in go.GetComponentsInChildren<ListBase>(true)) {
				DressRows(inner);
			}
		}
	}
}
