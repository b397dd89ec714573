using System.Collections.Generic;

/// <summary>
/// The window stack and state variables of one scene key ("Menu", "Game"). Pushes and pops are
/// announced through the static events, which BaseWindowFactory filters by scene key.
/// </summary>
public class SceneWindowStack
{
	/// <summary>
	/// For a push, win is the new entry and top the entry it covers. For a pop, win is the removed
	/// entry and top the one uncovered. top is null when there is none.
	/// </summary>
	public delegate void WindowStackEvent(WindowStackEntry win, WindowStackEntry top, string sceneKey);

	public static event WindowStackEvent OnPushWindow;
	public static event WindowStackEvent OnPopWindow;

	public string sceneKey;
	public List<WindowStackEntry> entries = new List<WindowStackEntry>();
	public Dictionary<string, string> sceneVars = new Dictionary<string, string>();

	public SceneWindowStack(string key)
	{
		sceneKey = key;
	}

	public WindowStackEntry Peek()
	{
		return (entries.Count > 0) ? entries[entries.Count - 1] : null;
	}

	public WindowStackEntry Push(string windowKey)
	{
		WindowStackEntry top = Peek();
		WindowStackEntry entry = new WindowStackEntry(windowKey);
		entries.Add(entry);
		if (OnPushWindow != null) {
			OnPushWindow(entry, top, sceneKey);
		}
		return entry;
	}

	public WindowStackEntry Pop()
	{
		WindowStackEntry entry = Peek();
		if (entry != null) {
			entries.RemoveAt(entries.Count - 1);
			if (OnPopWindow != null) {
				OnPopWindow(entry, Peek(), sceneKey);
			}
		}
		return entry;
	}

	// Announces every entry again, bottom first, for a factory that has just become ready.
	public void Reopen()
	{
		WindowStackEntry top = null;
		foreach (WindowStackEntry entry in new List<WindowStackEntry>(entries)) {
			if (OnPushWindow != null) {
				OnPushWindow(entry, top, sceneKey);
			}
			top = entry;
		}
	}

	// The windows of the last visit are gone with its scene; only those that persist a scene flip
	// are kept to be reopened.
	public void DropNonPersistentEntries()
	{
		entries.RemoveAll(entry => !entry.persistsSceneFlip);
	}

	/// <summary>
	/// The scene variables overlaid with the variables of each window, bottom to top, so the top
	/// window's values win.
	/// </summary>
	public Dictionary<string, string> GetState()
	{
		Dictionary<string, string> state = new Dictionary<string, string>(sceneVars);
		foreach (WindowStackEntry entry in entries) {
			foreach (KeyValuePair<string, string> kvp in entry.vars) {
				state[kvp.Key] = kvp.Value;
			}
		}
		return state;
	}
}
