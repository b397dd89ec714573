using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Host
{
	// The master asset bundle the LoadingScreen loads (StreamingAssets/Android/Master.unity3d):
	// blank placeholder prefabs for the sample data's items and fighter meshes, carrying the
	// components the code looks for on them (a pet its ability, an item its stats from the item
	// stats table). Each voice pack's sound pack is a bundle of its own
	// (StreamingAssets/Android/SoundPacks/<voice pack>.unity3d) holding a blank pack. No meshes, no
	// art. Installing it also gives the bot meta data placeholder its entries (Bots).
	public static class Bundles
	{
		static readonly Type[] Weapon = { typeof(EquipableJaltaria), typeof(StatItemJaltaria), typeof(StatWeaponJaltaria), typeof(JetPackWeapon) };

		// The equipment type each item prefab is authored with (EquipableJaltaria.type).
		static readonly Dictionary<string, EquipableType> Types = new Dictionary<string, EquipableType> {
			{ "Unarmed", EquipableType.WEAPON },
			{ "TrainingBlaster", EquipableType.WEAPON },
			{ "Blaster", EquipableType.WEAPON },
			{ "JetPack", EquipableType.JETPACK },
			{ "SuperJet", EquipableType.JETPACK },
			{ "LightPlating", EquipableType.ARMOR },
			{ "AnnouncerVoice", EquipableType.ANNOUNCER_VOICE_PACK },
			{ "ArcadeVoice", EquipableType.ANNOUNCER_VOICE_PACK },
			{ "ScrapDrone", EquipableType.PET },
		};

		// The sound packs' bundle folder (SoundPackEquipable loads from it) and their asset names'
		// ending.
		const string SoundPacks = "SoundPacks";
		const string Pack = "Pack";

		static readonly Dictionary<string, Type[]> Prefabs = new Dictionary<string, Type[]> {
			{ "Unarmed", Weapon },
			{ "TrainingBlaster", Weapon },
			{ "Blaster", Weapon },
			{ "JetPack", new[] { typeof(EquipableJaltaria), typeof(StatItemJaltaria), typeof(StatWeaponJaltaria), typeof(JetPackBasic) } },
			{ "SuperJet", new[] { typeof(EquipableJaltaria), typeof(StatItemJaltaria), typeof(StatWeaponJaltaria), typeof(JetPackSuper) } },
			{ "LightPlating", new[] { typeof(EquipableJaltaria), typeof(StatItemJaltaria) } },
			{ "AnnouncerVoice", new[] { typeof(SoundPackEquipable), typeof(StatItemJaltaria) } },
			{ "ArcadeVoice", new[] { typeof(SoundPackEquipable), typeof(StatItemJaltaria) } },
			{ "ScrapDrone", new[] { typeof(EquipableJaltaria), typeof(StatItemJaltaria), typeof(PetController) } },
			{ "ScoutT1", new[] { typeof(Animator) } },
			{ "ScoutT2", new[] { typeof(Animator) } },
			{ "ScoutT3", new[] { typeof(Animator) } },
			{ "HeavyT1", new[] { typeof(Animator) } },
			{ "HeavyT2", new[] { typeof(Animator) } },
			{ "HeavyT3", new[] { typeof(Animator) } },
		};

		// Writes the master bundle into the streaming assets and dresses its assets when loaded.
		public static void Install()
		{
			string folder = Path.Combine(EngineHost.StreamingAssetsPath, "Android");
			Directory.CreateDirectory(folder);
			List<string> names = new List<string>();
			foreach (string name in Prefabs.Keys) {
				names.Add(name + ".prefab");
			}
			File.WriteAllLines(Path.Combine(folder, "Master.unity3d"), names);
			Directory.CreateDirectory(Path.Combine(folder, SoundPacks));
			foreach (string name in Types.Keys.Where(k => Types[k] == EquipableType.ANNOUNCER_VOICE_PACK)) {
				File.WriteAllLines(Path.Combine(folder, SoundPacks, name + ".unity3d"), new[] { name + Pack + ".prefab" });
			}
			EngineHost.BundleAssetDresser -= Dress;
			EngineHost.BundleAssetDresser += Dress;
			Bots.Install();
		}

		static void Dress(string assetName, GameObject asset)
		{
			string name = Path.GetFileNameWithoutExtension(assetName);
			if (name.EndsWith(Pack) && Types.ContainsKey(name.Substring(0, name.Length - Pack.Length))) {
				asset.AddComponent<BlankSoundPack>();
				return;
			}
			Type[] components;
			if (Prefabs.TryGetValue(name, out components)) {
				foreach (Type t in components) {
					Placeholders.Add(asset, t);
				}
				EquipableType type;
				if (Types.TryGetValue(name, out type)) {
					asset.GetComponent<EquipableJaltaria>().type = type;
				}
				if (asset.GetComponent<Animator>() != null) {
					// a fighter mesh: the skinned mesh the player shows is under the animator
					GameObject mesh = EngineHost.CreateAsset("Mesh");
					mesh.AddComponent<SkinnedMeshRenderer>();
					mesh.transform.SetParent(asset.transform, false);
				}
				Placeholders.Fill(asset, true);
				SoundPackEquipable voice = asset.GetComponent<SoundPackEquipable>();
				if (voice != null) {
					voice.assetBundle = name;
					voice.prefabPath = name + Pack;
				}
				if (asset.GetComponent<StatItemJaltaria>() != null) {
					Stats(name, asset.GetComponent<StatItemJaltaria>());
				}
				if (asset.GetComponent<PetController>() != null) {
					// the pet's ability: it fetches the loot near the player, whenever it is ready
					GameObject ability = EngineHost.CreateAsset("CollectCoins");
					ability.transform.SetParent(asset.transform, false);
					ability.AddComponent<CollectCoinPetAbility>().trigger = PetAbilityTrigger.OnCooldown;
				}
			}
		}

		// The item the prefab is made for (the item table's prefab column) and its stats as the
		// item stats table gives them, as an authored prefab holds them: its id, sellable, and each
		// stat's base and per-level values, which its instances take when they wake.
		static void Stats(string prefabName, StatItemJaltaria stats)
		{
			LootItem item = LootItem.masterItemDict.Values.FirstOrDefault(x => x.prefab == prefabName);
			if (item == null) {
				return;
			}
			stats.itemId = item.id;
			JSONObject entry = new JSONObject(StaticDataManager.LoadDataFile(InventoryManager.ITEM_STATS_FILE), false).GetField(item.id.ToString());
			if (entry == null) {
				return;
			}
			stats.ReadNonStatFieldsFromJSON(entry);
			JSONObject values = entry.GetField("stats");
			for (int i = 0; values != null && i < values.list.Count; i++) {
				string stat = values.keys[i];
				StatBase.StatValue known = stats.GetStatValue(stat);
				if (known == null) {
					continue; // as FromJSON skips it
				}
				float value = values.list[i].list[0].n, perLevel = values.list[i].list[1].n;
				if (known.GetAsFloat() != null) {
					stats.statFloatSerializable.Add(new StatBase.SerializableFloatStat(stat.GetHashCode(), value, perLevel));
				} else {
					stats.statIntSerializable.Add(new StatBase.SerializableIntStat(stat.GetHashCode(), (int)value, (int)perLevel));
				}
			}
			stats.SetDefaultValues();
		}
	}

	// A voice pack's sound pack, blank: no clips (missing art) and no cue kind of its own (the
	// code's SoundPackTypes names none but None).
	public class BlankSoundPack : SoundPackBase
	{
		public override SoundPackTypes SoundPackType { get { return SoundPackTypes.None; } }

		public override string[] SoundPackKeys { get { return new string[0]; } }
	}
}
