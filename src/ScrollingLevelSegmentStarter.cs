/*
 * When activated, waits startDelay seconds and then tells the linked ScrollingLevelSegment to
 * start scrolling.
 */
using UnityEngine;
using System.Collections;

public class ScrollingLevelSegmentStarter : Activatable {

	public ScrollingLevelSegment levelSegment;
	public float startDelay = 0;

	public override void Activate()
	{
		base.Activate();

		// Cancelling the pending coroutine makes a repeated activation restart the countdown
		// rather than queue a second start.
		StopAllCoroutines();
		StartCoroutine(StartAfterDelay(startDelay));
	}


	private IEnumerator StartAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);

		if (levelSegment != null)
		{
			levelSegment.StartScrolling();
		}
	}
}
