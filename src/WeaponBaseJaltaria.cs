using UnityEngine;

/// <summary>
/// Base of this game's own weapons (the jetpack sword). On destruction it lets go of its owner's
/// death event, which WeaponBase.Init subscribed to.
/// </summary>
public class WeaponBaseJaltaria : WeaponBase
{
	protected virtual void OnDestroy()
	{
		if (EntityOwner != null)
		{
			EntityOwner.onDied -= OnOwnerDied;
		}
	}
}
