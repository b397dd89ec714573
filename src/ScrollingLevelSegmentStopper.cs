/*
 * When activated, waits stopDelay seconds and then tells the linked ScrollingLevelSegment to stop
 * scrolling.
 */
using UnityEngine;
using System.Collections;

public class ScrollingLevelSegmentStopper : Activatable {

	public ScrollingLevelSegment levelSegment;
	public float stopDelay = 0;

	public override void Activate()
	{
		base.Activate();

		StopAllCoroutines();
		StartCoroutine(StopAfterDelay(stopDelay));
	}


	private IEnumerator StopAfterDelay(float delay)
	{
		// A delay of zero or less skips the wait, so the stop happens in the same frame as the
		// activation.
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}

		if (levelSegment != null)
		{
			levelSegment.StopScrolling();
		}
	}
}
