using UnityEngine;

/// <summary>
/// The Launch scene's mode. ModeManager.Awake creates the managers, AccountManager among them,
/// before the scene's LoadingScreen loads the master bundle, which reads AccountManager.
/// </summary>
public class LaunchManager : ModeManager
{
}
