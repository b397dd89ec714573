using UnityEngine;

/// <summary>
/// An ability slot jetpack. PlayerController offers it every touch, swipe and tap first; the
/// gesture named by activationInput fires it and is then consumed. Its hits can slow time through
/// the equipped sword.
/// </summary>
public class JetPackAbility : JetPackBasic
{
	public enum ActivationInput
	{
		TAP,
		SWIPE,
		TWO_FINGER_TOUCH,
	}

	public ActivationInput activationInput = ActivationInput.TAP;

	/// <summary>
	/// Hits made through this ability go through the sword with the ability as time-dilation
	/// source.
	/// </summary>
	public override void FireSwordOnCollision(StatCharacterJaltaria statChar, float damageMod = 1, bool applyWeaponDamageMultiplier = true)
	{
		if (EquippedWeapon == null || statChar == null)
		{
			return;
		}
		float mod = applyWeaponDamageMultiplier ? damageMod * FinalWeaponDamageMultiplier : damageMod;
		EquippedWeapon.ForceHitTarget(statChar, mod, this, this);
	}

	/// <summary>
	/// Slows time after a hit of this ability, unless forceOff is set.
	/// </summary>
	public void StartTimeDilation(bool hitKilledTarget, bool forceOff)
	{
		if (!forceOff && EquippedWeapon != null)
		{
			EquippedWeapon.StartTimeDilation(hitKilledTarget);
		}
	}

	protected bool TryActivate(ActivationInput input)
	{
		if (input != activationInput)
		{
			return false;
		}
		return FireWeapon(null);
	}

	public bool HandleTouch(Vector2 touchPos, int fingerId)
	{
		return false;
	}

	public bool HandleTouchMove(Vector2 touchPos, int fingerId)
	{
		return false;
	}

	public bool HandleUntouch(Vector2 touchPos, int fingerId)
	{
		return false;
	}

	public bool HandleSwipe(Vector2 swipeDirection, int fingerId)
	{
		return TryActivate(ActivationInput.SWIPE);
	}

	public bool HandleTouchTwoFinger(Vector2 touchPos1, Vector2 touchPos2, int fingerId1, int fingerId2)
	{
		return TryActivate(ActivationInput.TWO_FINGER_TOUCH);
	}

	public bool HandleUntouchTwoFinger(Vector2 touchPos1, Vector2 touchPos2, int fingerId1, int fingerId2)
	{
		return false;
	}

	public bool HandleTap(Vector2 tapPos, int fingerId)
	{
		return TryActivate(ActivationInput.TAP);
	}
}
