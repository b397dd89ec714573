using UnityEngine;

/// <summary>
/// A breakable piece of the level. A beam or a dash that is allowed to break things smashes it:
/// it is switched off for good.
/// </summary>
public class Smashable : MonoBehaviour
{
	/// <summary>
	/// Smashed by a beam; smasher is the character controller of the beam's owner.
	/// </summary>
	public void Activate(CharacterController smasher)
	{
		Break();
	}

	/// <summary>
	/// Smashed by a projectile of a jet pack dash.
	/// </summary>
	public void Smash(JetPackBasic jetPack)
	{
		Break();
	}

	protected void Break()
	{
		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);
		}
	}
}
