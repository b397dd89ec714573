/*
 * Plays an Animation clip on activation. On deactivation it either plays a separate clip or stops
 * the deactivate target. Start caches the activate target's local transform so ResetRuntime can
 * stop playback and snap the target back to that pose.
 */
using UnityEngine;

public class AnimationActivator : Activatable
{
	public Animation activateTarget;

	public AnimationClip activateClip;

	public Animation deactivateTarget;

	public AnimationClip deactivateClip;

	protected Vector3 orgPosition;

	protected Quaternion orgRotation;

	protected Vector3 orgScale;

	protected bool hasCacheOrgTrans;

	public override void ResetRuntime()
	{
		if (activateTarget != null)
		{
			if (activateClip != null)
			{
				activateTarget.Stop();
			}
			// Guards against writing default zero values when ResetRuntime runs before Start has
			// cached the pose.
			if (hasCacheOrgTrans)
			{
				activateTarget.transform.localPosition = orgPosition;
				activateTarget.transform.localRotation = orgRotation;
				activateTarget.transform.localScale = orgScale;
			}
		}
	}

	protected override void Start()
	{
		if (activateTarget != null)
		{
			orgPosition = activateTarget.transform.localPosition;
			orgRotation = activateTarget.transform.localRotation;
			orgScale = activateTarget.transform.localScale;
			hasCacheOrgTrans = true;
		}
		base.Start();
	}

	public override void Activate()
	{
		base.Activate();
		if (activateTarget != null && activateClip != null)
		{
			// Played by clip name, so the clip must be in that Animation component's clip list
			// under the same name.
			activateTarget.Play(activateClip.name);
		}
	}

	public override void Deactivate()
	{
		base.Deactivate();
		if (deactivateTarget != null)
		{
			if (deactivateClip != null)
			{
				deactivateTarget.Play(deactivateClip.name);
			}
			else
			{
				deactivateTarget.Stop();
			}
		}
	}
}
