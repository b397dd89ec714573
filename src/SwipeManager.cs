using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the touches of each frame into events, in screen pixels. Per finger: OnTouch when it goes
/// down, OnTouchMove while it moves, OnSwipe once when it has moved swipeMinDistance from where it
/// went down (with that offset as the direction), OnUntouch when it lifts, and OnTap when it
/// lifts before tapMaxTime without having swiped. OnTouchTwoFinger fires when a second finger goes
/// down, and OnUntouchTwoFinger when one of those two lifts.
/// </summary>
public class SwipeManager : MonoBehaviour
{
	public delegate void TouchEvent(Vector2 touchPos, int fingerId);
	public delegate void TwoFingerTouchEvent(Vector2 touchPos1, Vector2 touchPos2, int fingerId1, int fingerId2);

	protected class FingerState
	{
		public Vector2 startPos;
		public Vector2 lastPos;
		public float startTime;
		public bool swiped;
	}

	// The last one awake; kept when it is destroyed, so handlers are still removed from it on
	// scene unload.
	public static SwipeManager Instance { get; protected set; }

	public float swipeMinDistance = 50f;
	public float tapMaxTime = 0.3f;

	public event TouchEvent OnTouch;
	public event TouchEvent OnTouchMove;
	public event TouchEvent OnUntouch;
	public event TouchEvent OnSwipe;
	public event TouchEvent OnTap;
	public event TwoFingerTouchEvent OnTouchTwoFinger;
	public event TwoFingerTouchEvent OnUntouchTwoFinger;

	protected Dictionary<int, FingerState> fingers = new Dictionary<int, FingerState>();
	protected bool twoFingerActive = false;

	/// <summary>
	/// Fingers currently down.
	/// </summary>
	public int TouchCount
	{
		get { return fingers.Count; }
	}

	protected virtual void Awake()
	{
		Instance = this;
	}

	protected virtual void Update()
	{
		foreach (Touch touch in Input.touches) {
			switch (touch.phase) {
			case TouchPhase.Began:
				TouchBegan(touch.fingerId, touch.position);
				break;
			case TouchPhase.Moved:
				TouchMoved(touch.fingerId, touch.position);
				break;
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				TouchEnded(touch.fingerId, touch.position);
				break;
			}
		}
	}

	protected void TouchBegan(int fingerId, Vector2 pos)
	{
		FingerState state = new FingerState();
		state.startPos = pos;
		state.lastPos = pos;
		state.startTime = Time.realtimeSinceStartup;
		fingers[fingerId] = state;

		if (OnTouch != null) OnTouch(pos, fingerId);

		if (fingers.Count == 2 && !twoFingerActive) {
			twoFingerActive = true;
			RaiseTwoFinger(OnTouchTwoFinger);
		}
	}

	protected void TouchMoved(int fingerId, Vector2 pos)
	{
		FingerState state;
		if (!fingers.TryGetValue(fingerId, out state)) return;
		state.lastPos = pos;

		if (OnTouchMove != null) OnTouchMove(pos, fingerId);

		Vector2 offset = pos - state.startPos;
		if (!state.swiped && offset.magnitude >= swipeMinDistance) {
			state.swiped = true;
			if (OnSwipe != null) OnSwipe(offset, fingerId);
		}
	}

	protected void TouchEnded(int fingerId, Vector2 pos)
	{
		FingerState state;
		if (!fingers.TryGetValue(fingerId, out state)) return;
		state.lastPos = pos;

		if (twoFingerActive) {
			twoFingerActive = false;
			RaiseTwoFinger(OnUntouchTwoFinger);
		}

		fingers.Remove(fingerId);

		if (OnUntouch != null) OnUntouch(pos, fingerId);

		if (!state.swiped && Time.realtimeSinceStartup - state.startTime <= tapMaxTime && (pos - state.startPos).magnitude < swipeMinDistance) {
			if (OnTap != null) OnTap(pos, fingerId);
		}
	}

	// Passes the two oldest fingers still down, in the order they went down.
	protected void RaiseTwoFinger(TwoFingerTouchEvent handler)
	{
		if (handler == null || fingers.Count < 2) return;
		List<KeyValuePair<int, FingerState>> down = new List<KeyValuePair<int, FingerState>>(fingers);
		down.Sort((a, b) => a.Value.startTime.CompareTo(b.Value.startTime));
		handler(down[0].Value.lastPos, down[1].Value.lastPos, down[0].Key, down[1].Key);
	}
}
