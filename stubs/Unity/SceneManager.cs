// Stand-in for the Unity engine API (UnityEngine.SceneManagement.SceneManager).
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// Takes effect at the end of the frame: every root object not kept by DontDestroyOnLoad is
		// destroyed and the scene's registered builder runs.
		public static void LoadScene(string sceneName)
		{
			if (sceneName == null || !Engine.s_SceneBuilders.ContainsKey(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			Engine.s_PendingScene = sceneName;
		}
	}
}
