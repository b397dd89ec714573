/*
 * Drives a level segment whose geometry is moved by a ScrollingGeometryController. Init creates a
 * child copy of the assigned controller prefab and subscribes to its start and finish events.
 * StartScrolling and StopScrolling forward to that copy, passing this segment's speed and
 * acceleration. When scrolling starts, the active-phase colliders are enabled and the start
 * activatables fire. When it finishes, those colliders turn off, the finished-phase colliders turn
 * on and the finish activatables fire. ResetRuntime resets the controller, disables both collider
 * sets and unsubscribes, so Init must run again before the handlers respond to events.
 */
using UnityEngine;

public class ScrollingLevelSegment : LevelSegment {

	public ScrollingGeometryController scrollingController;
	public float scrollingSpeed = 8.0f;
	public float scrollingAcceleration = 2.0f;

	public Collider[] activeColliders;
	public Collider[] finishedColliders;

	public Activatable[] activatorsOnStart;
	public Activatable[] activatorsOnFinished;

	/// <summary>
	/// Created at most once from the prefab and kept across revives, because Init only instantiates
	/// while this is still null.
	/// </summary>
	protected ScrollingGeometryController scrollingControllerInstance;

	public override void Init(bool onRevive)
	{
		base.Init(onRevive);

		if (scrollingController != null && scrollingControllerInstance == null)
		{
			scrollingControllerInstance = Instantiate(scrollingController);
			scrollingControllerInstance.transform.SetParent(transform, false);
		}

		if (scrollingControllerInstance != null)
		{
			// Removing each handler before adding it leaves one subscription per handler when Init
			// runs again on revive, so a single event never runs a handler twice.
			scrollingControllerInstance.OnScrollingStarted -= ScrollingStarted;
			scrollingControllerInstance.OnScrollingStarted += ScrollingStarted;
			scrollingControllerInstance.OnScrollingFinished -= ScrollingFinished;
			scrollingControllerInstance.OnScrollingFinished += ScrollingFinished;

			scrollingControllerInstance.Init();
		}
	}

	public override void ResetRuntime ()
	{
		if (scrollingControllerInstance != null)
		{
			scrollingControllerInstance.ResetRuntime();
		}

		// Both collider arrays are walked without checking the array itself, so they must be
		// assigned, though they may be empty.
		for (int i = 0; i < activeColliders.Length; i++)
		{
			if (activeColliders[i] != null)
			{
				activeColliders[i].enabled = false;
			}
		}

		// Finished-phase colliders stay off until ScrollingFinished turns them on.
		for (int i = 0; i < finishedColliders.Length; i++)
		{
			if (finishedColliders[i] != null)
			{
				finishedColliders[i].enabled = false;
			}
		}

		// Once detached here, the handlers stay off until the next Init adds them back, so
		// scrolling events in between leave the colliders and activatables untouched.
		if (scrollingControllerInstance != null)
		{
			scrollingControllerInstance.OnScrollingStarted -= ScrollingStarted;
			scrollingControllerInstance.OnScrollingFinished -= ScrollingFinished;
		}

		base.ResetRuntime();
	}

	public void StartScrolling()
	{
		if (scrollingControllerInstance != null)
		{
			scrollingControllerInstance.StartScrolling(scrollingSpeed, scrollingAcceleration);
		}
	}

	public void StopScrolling()
	{
		if (scrollingControllerInstance != null)
		{
			scrollingControllerInstance.StopScrolling();
		}
	}

	/// <summary>
	/// Reached only through the controller's OnScrollingStarted event after Init has subscribed it.
	/// </summary>
	private void ScrollingStarted()
	{
		for (int i = 0; i < activeColliders.Length; i++)
		{
			if (activeColliders[i] != null)
			{
				activeColliders[i].enabled = true;
			}
		}

		for (int i = 0; i < activatorsOnStart.Length; i++)
		{
			if (activatorsOnStart[i] != null)
			{
				activatorsOnStart[i].Activate();
			}
		}
	}

	/// <summary>
	/// Swaps the collider sets so that, after scrolling, only the finished-phase colliders are
	/// enabled.
	/// </summary>
	private void ScrollingFinished()
	{
		for (int i = 0; i < activeColliders.Length; i++)
		{
			if (activeColliders[i] != null)
			{
				activeColliders[i].enabled = false;
			}
		}

		for (int i = 0; i < finishedColliders.Length; i++)
		{
			if (finishedColliders[i] != null)
			{
				finishedColliders[i].enabled = true;
			}
		}

		for (int i = 0; i < activatorsOnFinished.Length; i++)
		{
			if (activatorsOnFinished[i] != null)
			{
				activatorsOnFinished[i].Activate();
			}
		}
	}
}
