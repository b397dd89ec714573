/*
 * Applies one buff group's effect to a target stat and manages how long it lasts. RunBuf asks the
 * group for per-application state, then does one of three things: it starts a timed coroutine that
 * applies the effect in fractional steps, it applies the effect once for event-based buffs, or it
 * applies and removes the effect at once. percentApplied records how much of the effect is on the
 * stat, so the stacker can switch the instance off and on through SetActive without losing or
 * double-counting it. DeactivateBufGroup ends the buff and destroys this component.
 */
using UnityEngine;
using System.Collections;

public class AppliedBufGroupInstance : MonoBehaviour
{
	public BufStacker bufStacker;
	public BufGroupInstance bufGroupInstance;
	public StatBase stat;
	/// <summary>
	/// Fraction of the effect currently on the stat, from 0 to 1. It is passed back to the group on
	/// removal so that only what is applied gets undone.
	/// </summary>
	public float percentApplied;

	public bool isEnabledByStacker;
	public bool hasActivated;

	public bool everApplied;
	private float bufStartTime;
	private float bufEventDuration;
	private bool bufIsRunning;
	private BufBase.BufBaseState[] bufStates;

	public void Init_AppliedBufGroupInstance(BufStacker _bufStacker, BufGroupInstance _bufGroupInstance, StatBase _target)
	{
		bufStacker = _bufStacker;
		bufGroupInstance = _bufGroupInstance;
		percentApplied = 0.0f;
		isEnabledByStacker = true;
		hasActivated = false;
		everApplied = false;
		stat = _target;
	}

	public void RunBuf(bool eventBased, float eventDuration, Component activator)
	{
		bufStartTime = Time.time;
		bufEventDuration = eventDuration;
		bufIsRunning = true;
		bufStates = bufGroupInstance.BufGroup.GetInitialState(stat, activator);

		if (bufGroupInstance.BufGroup.duration > 0.0f) {
			StartCoroutine("RunDurationBuf");
		}
		else if (eventBased) {
			ActivateBufGroup();
		}
		else {
			ActivateBufGroup();
			DeactivateBufGroup();
		}
	}

	private IEnumerator RunDurationBuf()
	{
		float appliedAmount = 0.0f;
		float applicationInterval = bufGroupInstance.BufGroup.applicationInterval;
		float duration = bufGroupInstance.BufGroup.duration;

		if (applicationInterval > 0.0f) {
			// Spreads the effect over duration/interval + 1 steps, with the last step at the end.
			// With interval 1 and duration 4, percentPer is 0.2 and the loop applies 0.2, 0.4, 0.6
			// and 0.8. The top-up after the loop brings it to 1.0.
			float percentPer = applicationInterval / (duration + applicationInterval);
			float time = 0.0f;
			while(time < duration) {
				float newPercent = Mathf.Min(appliedAmount + percentPer, 1.0f);
				IncrementalActivateBufGroup(newPercent, appliedAmount);
				appliedAmount = newPercent;

				// The last wait is clipped so the loop finishes at duration. time still advances
				// by a full interval, so the loop exits.
				float waitTime = Mathf.Min(applicationInterval, duration - time);
				yield return new WaitForSeconds(waitTime);
				time += applicationInterval;
			}

			if (appliedAmount < 1.0f) {
				IncrementalActivateBufGroup(1.0f, appliedAmount);
				appliedAmount = 1.0f;
			}
		}
		else {
			appliedAmount = 1.0f;
			ActivateBufGroup();
			
			yield return new WaitForSeconds(duration);
		}

		DeactivateBufGroup();
	}

	public float GetRemainingBufDuration()
	{
		if (!bufIsRunning) {
			return 0.0f;
		}
		else if (bufGroupInstance.BufGroup.duration > 0.0f) {
			return (bufStartTime + bufGroupInstance.BufGroup.duration - Time.time);
		}
		else if (bufGroupInstance.BufGroup.eventType == BufGroup.EventType.EQUIPPED_NO_DMG || bufGroupInstance.BufGroup.eventType == BufGroup.EventType.EQUIPPED) {
			// Equipped buffs with no duration report unlimited remaining time.
			return float.MaxValue;
		}
		else {
			return (bufStartTime + bufEventDuration - Time.time);
		}
	}

	public void CancelBuf()
	{
		if (bufIsRunning) {
			StopCoroutine("RunDurationBuf");
			DeactivateBufGroup();
			bufIsRunning = false;
		}
	}

	public void ActivateBufGroup()
	{
		if (isEnabledByStacker) {
			bufGroupInstance.BufGroup.ActivateBufGroup(bufStates, false);
			percentApplied = 1.0f;
			everApplied = true;
		}
		hasActivated = true;
	}

	public void SetActive(bool active)
	{
		if (isEnabledByStacker == active) {
			return;
		}

		isEnabledByStacker = active;

		if (isEnabledByStacker) {
			// Reapplies only if the buff has already fired and nothing is currently on the stat.
			// everApplied is forwarded here, while ActivateBufGroup passes false.
			if (hasActivated && percentApplied == 0.0f) {
				bufGroupInstance.BufGroup.ActivateBufGroup(bufStates, everApplied);
				percentApplied = 1.0f;
				everApplied = true;
			}
		}
		else if (percentApplied > 0.0f) {
			bufGroupInstance.BufGroup.DeactivateBufGroup(bufStates, percentApplied, false);
			percentApplied = 0.0f;
		}
	}
	
	public void IncrementalActivateBufGroup(float percentNow, float percentPrev)
	{
		if (isEnabledByStacker) {
			float changeAmount = percentNow - percentPrev;

			// The change is applied on top of percentApplied. Steps that happen while the stacker
			// has this instance disabled are neither applied nor counted.
			bufGroupInstance.BufGroup.IncrementalActivateBufGroup(bufStates, percentApplied + changeAmount, percentApplied);
			percentApplied += changeAmount;
		}
	}

	public void DeactivateBufGroup()
	{
		// The effect must be removed before bufStates is cleared, because the group needs those
		// states to undo it.
		bufIsRunning = false;
		bufGroupInstance.BufGroup.DeactivateBufGroup(bufStates, percentApplied, true);
		bufStacker.DetachBuf(this);
		bufGroupInstance.DetachBuf(stat);
		bufStates = null;

		// Destroys only this component, not its GameObject.
		Destroy(this);
	}
}
