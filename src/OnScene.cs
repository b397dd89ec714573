/// <summary>
/// Callback receiving one scene name string and returning nothing.
/// </summary>
public delegate void OnScene(string sceneName);
