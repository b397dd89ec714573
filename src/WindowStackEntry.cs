using System.Collections.Generic;

/// <summary>
/// One window on a scene's stack: which window it is, and the state variables the window pushed
/// for its widgets. Each entry gets its own uid, so two entries of the same window differ.
/// </summary>
public class WindowStackEntry
{
	private static int nextUid = 1;

	public string windowKey;
	public int uid;
	// Copied from the window prefab when it is created. Entries without it are dropped when their
	// scene is loaded again.
	public bool persistsSceneFlip = false;

	public Dictionary<string, string> vars = new Dictionary<string, string>();

	public WindowStackEntry(string key)
	{
		windowKey = key;
		uid = nextUid++;
	}

	public void PushVar(string key, string val)
	{
		vars[key] = val;
	}

	public void PopVar(string key)
	{
		vars.Remove(key);
	}
}
