/*
 * Fires one Animator trigger on activation and another on deactivation, after the base handling.
 * Each is skipped when its target is missing or its trigger name is null or empty, and the two
 * targets may be different Animators.
 */
using UnityEngine;

public class AnimatorActivator : Activatable
{
	public Animator activateTarget;

	public string activateTrigger;

	public Animator deactivateTarget;

	public string deactivateTrigger;

	public override void Activate()
	{
		base.Activate();
		if (activateTarget != null && activateTrigger != null && activateTrigger.Length > 0)
		{
			activateTarget.SetTrigger(activateTrigger);
		}
	}

	public override void Deactivate()
	{
		base.Deactivate();
		if (deactivateTarget != null && deactivateTrigger != null && deactivateTrigger.Length > 0)
		{
			deactivateTarget.SetTrigger(deactivateTrigger);
		}
	}
}
