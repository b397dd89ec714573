using System.Collections;
using UnityEngine;

/// <summary>
/// Waits for one play-through of an animator state. Call Setup, then Play the state, then yield
/// on Wait: it lets the Play take effect for a frame and then waits while that state is the
/// current one and has not reached its end. A state that never becomes current ends the wait.
/// </summary>
public class UIAnimationStateWaitHelper
{
	protected Animator animator;
	protected int stateHash;
	protected int baseLayerStateHash;

	public void Setup(Animator anim, string stateName)
	{
		animator = anim;
		stateHash = Animator.StringToHash(stateName);
		baseLayerStateHash = Animator.StringToHash("Base Layer." + stateName);
	}

	public IEnumerator Wait()
	{
		yield return null;

		while (animator != null)
		{
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
			if ((info.fullPathHash != stateHash && info.fullPathHash != baseLayerStateHash) || info.normalizedTime >= 1f)
			{
				break;
			}
			yield return null;
		}
	}
}
