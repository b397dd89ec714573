using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Host
{
	// The master asset bundle the LoadingScreen loads (StreamingAssets/Android/Master.unity3d):
	// blank placeholder prefabs for the sample data's items and fighter meshes, carrying the
	// components the code looks for on them (a pet its ability). No meshes, no art. Installing it
	// also gives the bot meta data placeholder its entries (Bots).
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
			EngineHost.BundleAssetDresser -= Dress;
			EngineHost.BundleAssetDresser += Dress;
			Bots.Install();
		}

		static void Dress(string assetName, GameObject asset)
		{
			Type[] components;
			if (Prefabs.TryGetValue(Path.GetFileNameWithoutExtension(assetName), out components)) {
				foreach (Type t in components) {
					Placeholders.Add(asset, t);
				}
				EquipableType type;
				if (Types.TryGetValue(Path.GetFileNameWithoutExtension(assetName), out type)) {
					asset.GetComponent<EquipableJaltaria>().type = type;
				}
				if (asset.GetComponent<Animator>() != null) {
					// a fighter mesh: the skinned mesh the player shows is under the animator
					GameObject mesh = EngineHost.CreateAsset("Mesh");
					mesh.AddComponent<SkinnedMeshRenderer>();
					mesh.transform.SetParent(asset.transform, false);
				}
				Placeholders.Fill(asset, true);
				if (asset.GetComponent<PetController>() != null) {
					// the pet's ability: it fetches the loot near the player, whenever it is ready
					GameObject ability = EngineHost.CreateAsset("CollectCoins");
					ability.transform.SetParent(asset.transform, false);
					ability.AddComponent<CollectCoinPetAbility>().trigger = PetAbilityTrigger.OnCooldown;
				}
			}
		}
	}
}
