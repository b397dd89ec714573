using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a SceneWindowStack per scene key across scene loads. Windows are opened and closed by
/// pushing and popping entries; BaseWindowFactory builds the instances. "Current" members act on
/// the scene last reported by HandleOnSceneLoaded.
/// </summary>
public class UIStateManager : MonoBehaviour
{
	public static UIStateManager Instance { get; protected set; }

	protected Dictionary<string, SceneWindowStack> sceneStacks = new Dictionary<string, SceneWindowStack>();

	public string CurrentSceneName { get; protected set; }

	public static void Create()
	{
		if (Instance == null) {
			GameObject topGO = new GameObject("UIStateManager");
			Instance = topGO.AddComponent<UIStateManager>();
			Instance.CurrentSceneName = string.Empty;
			DontDestroyOnLoad(topGO);
		}
	}

	void OnDestroy()
	{
		if (Instance == this) {
			Instance = null;
		}
	}

	protected SceneWindowStack GetStack(string sceneKey)
	{
		SceneWindowStack stack;
		if (!sceneStacks.TryGetValue(sceneKey, out stack)) {
			stack = new SceneWindowStack(sceneKey);
			sceneStacks[sceneKey] = stack;
		}
		return stack;
	}

	/// <summary>
	/// Called by the scene's window factory when the scene has loaded: it becomes the current
	/// scene, and the entries of windows that do not persist a scene flip are dropped.
	/// </summary>
	public void HandleOnSceneLoaded(string sceneKey)
	{
		CurrentSceneName = sceneKey;
		GetStack(sceneKey).DropNonPersistentEntries();
	}

	public void ReopenSceneWindowStack(string sceneKey)
	{
		GetStack(sceneKey).Reopen();
	}

	public void PushWindow(string sceneKey, string windowKey)
	{
		GetStack(sceneKey).Push(windowKey);
	}

	public void PopWindow(string sceneKey)
	{
		GetStack(sceneKey).Pop();
	}

	public WindowStackEntry PeekWindow(string sceneKey)
	{
		return GetStack(sceneKey).Peek();
	}

	public bool IsAnyWindowOpen()
	{
		return GetStack(CurrentSceneName).entries.Count > 0;
	}

	public Dictionary<string, string> GetCurrentUIState(string sceneKey)
	{
		return GetStack(sceneKey).GetState();
	}

	public void PushSceneVar(string sceneKey, string key, string val)
	{
		GetStack(sceneKey).sceneVars[key] = val;
	}

	// Removes the scene variable and returns the value it had (null if none).
	public string PopSceneVar(string sceneKey, string key)
	{
		SceneWindowStack stack = GetStack(sceneKey);
		string val;
		if (stack.sceneVars.TryGetValue(key, out val)) {
			stack.sceneVars.Remove(key);
			return val;
		}
		return null;
	}

	public void PushCurrentSceneVar(string key, string val)
	{
		PushSceneVar(CurrentSceneName, key, val);
	}

	public string PopCurrentSceneVar(string key)
	{
		return PopSceneVar(CurrentSceneName, key);
	}

	// Reads the current scene's state, window variables included.
	public string GetCurrentSceneVar(string key)
	{
		string val;
		if (GetCurrentUIState(CurrentSceneName).TryGetValue(key, out val)) {
			return val;
		}
		return null;
	}
}
