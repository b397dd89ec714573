using UnityEngine;

/// <summary>
/// The Launch scene's mode. ModeManager.Awake creates the managers, AccountManager among them,
/// before the scene's LoadingScreen loads the master bundle, which reads AccountManager.
/// The scene moves on to Menu as soon as that bundle has loaded, while a request sent through this
/// mode's ClientRequests (a returning device's first server update) may still wait for its reply:
/// the mode is kept across the load until the next mode runs and its requests are answered, so
/// their callbacks run.
/// </summary>
public class LaunchManager : ModeManager
{
	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);
	}

	void Update()
	{
		if (Instance != null && !GetComponent<ClientRequests>().IsWaitingOnResponses())
		{
			Destroy(gameObject);
		}
	}
}
