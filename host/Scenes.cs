using UnityEngine;

namespace Host
{
	// The scene builders: for each scene the code loads, the root objects and project components
	// the code requires that scene to hold. No art, no layouts.
	public static class Scenes
	{
		public const string First = "Launch";

		public static void Register()
		{
			EngineHost.RegisterScene("Launch", Launch);
			EngineHost.RegisterScene("Loading", Loading);
			EngineHost.RegisterScene("Menu", Menu);
			EngineHost.RegisterScene("Game", Game);
		}

		static void Launch()
		{
		}

		static void Loading()
		{
		}

		static void Menu()
		{
		}

		static void Game()
		{
		}
	}
}
