using System;
using UnityEngine;

namespace Host
{
	// Prints each step of the start as it happens: the scene loaded, the account's state, the
	// static data the account waits for, and the menu's player taking its character.
	public class Trace
	{
		static readonly string[] AccountData = { "CharacterDb", "EquipableDb", "InventoryDb", "XPExport" };

		string scene;
		string state;
		bool dataLoaded;
		CharacterJaltaria character;

		public void Frame()
		{
			if (EngineHost.ActiveScene != scene) {
				scene = EngineHost.ActiveScene;
				Console.WriteLine("host: scene " + scene);
			}
			string newState = AccountManager.Instance != null ? AccountManager.Instance.State.ToString() : null;
			if (newState != state) {
				state = newState;
				Console.WriteLine("host: account " + (state ?? "none"));
			}
			if (!dataLoaded && Array.TrueForAll(AccountData, StaticDataManager.IsDataLoaded)) {
				dataLoaded = true;
				Console.WriteLine("host: static data loaded: " + string.Join(", ", AccountData));
			}
			MenuManager menu = MenuManager.Instance;
			if (menu != null && menu.Player != null && menu.Player.CurrentCharacter != null && menu.Player.CurrentCharacter != character) {
				character = menu.Player.CurrentCharacter;
				Console.WriteLine("host: menu player initialised with " + character.Meta.characterName);
			}
		}
	}
}
