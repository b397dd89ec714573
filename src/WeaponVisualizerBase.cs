using UnityEngine;

/// <summary>
/// Shows a weapon's firing: the visualization appears when the weapon starts firing, is updated
/// every frame with the fraction of the firing time passed, and is hidden when firing ends or is
/// interrupted. The weapon is the one on this object or its parents unless set.
/// </summary>
public class WeaponVisualizerBase : MonoBehaviour
{
	public WeaponBase weapon;

	protected bool isShowing;
	protected float firingStartTime;

	protected virtual void Start()
	{
		if (weapon == null)
		{
			weapon = GetComponentInParent<WeaponBase>();
		}
		if (weapon != null)
		{
			weapon.OnWeaponFiring += OnWeaponFiring;
			weapon.OnWeaponEndExitFiring += OnWeaponFiringEnded;
			weapon.OnWeaponInterrupted += OnWeaponFiringEnded;
		}
	}

	protected virtual void OnDestroy()
	{
		if (weapon != null)
		{
			weapon.OnWeaponFiring -= OnWeaponFiring;
			weapon.OnWeaponEndExitFiring -= OnWeaponFiringEnded;
			weapon.OnWeaponInterrupted -= OnWeaponFiringEnded;
		}
	}

	protected virtual void Update()
	{
		if (isShowing && weapon != null)
		{
			// The firing time is the fire interval; without one the visualization stays at its
			// start.
			float duration = weapon.FireInterval;
			float normalizedTime = duration > 0.0f ? Mathf.Clamp01((Time.time - firingStartTime) / duration) : 0.0f;
			UpdateFiringVisualization(normalizedTime);
		}
	}

	private void OnWeaponFiring(WeaponBase firingWeapon)
	{
		isShowing = true;
		firingStartTime = Time.time;
		ShowFiringVizualization();
	}

	private void OnWeaponFiringEnded(WeaponBase firingWeapon)
	{
		if (isShowing)
		{
			isShowing = false;
			HideFiringVisualization();
		}
	}

	protected virtual void ShowFiringVizualization()
	{
	}

	protected virtual void UpdateFiringVisualization(float normalizedTime)
	{
	}

	protected virtual void HideFiringVisualization()
	{
	}
}
