using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Endless-mode scenery that scrolls past the player: while scrolling, the controller's children
/// move along scrollDirection (local space), speeding up and slowing down by the acceleration.
/// OnScrollingStarted fires on StartScrolling, OnScrollingFinished once a stop has slowed the
/// scenery to rest. The scrolling controller is ActiveController, so the skybox can follow its
/// moves.
/// </summary>
public class ScrollingGeometryController : MonoBehaviour
{
	public static ScrollingGeometryController ActiveController { get; private set; }

	public event Action OnScrollingStarted;
	public event Action OnScrollingFinished;

	public Vector3 scrollDirection = Vector3.back;

	/// <summary>
	/// This frame's move of the children, in the controller's local space.
	/// </summary>
	public Vector3 LastMoveVector { get; private set; }

	protected float speed;
	protected float targetSpeed;
	protected float acceleration;
	protected bool scrolling;

	protected List<Transform> pieces = new List<Transform>();
	protected List<Vector3> startPositions = new List<Vector3>();

	public void Init()
	{
		// The starting placement is taken once, so ResetRuntime puts the scenery back to it.
		if (pieces.Count == 0)
		{
			foreach (Transform child in transform)
			{
				pieces.Add(child);
				startPositions.Add(child.localPosition);
			}
		}
	}

	public void ResetRuntime()
	{
		scrolling = false;
		speed = 0f;
		targetSpeed = 0f;
		LastMoveVector = Vector3.zero;
		if (ActiveController == this)
		{
			ActiveController = null;
		}
		for (int i = 0; i < pieces.Count; i++)
		{
			if (pieces[i] != null)
			{
				pieces[i].localPosition = startPositions[i];
			}
		}
	}

	public void StartScrolling(float scrollSpeed, float scrollAcceleration)
	{
		targetSpeed = scrollSpeed;
		acceleration = scrollAcceleration;
		scrolling = true;
		ActiveController = this;
		if (OnScrollingStarted != null)
		{
			OnScrollingStarted();
		}
	}

	public void StopScrolling()
	{
		targetSpeed = 0f;
	}

	private void Update()
	{
		if (!scrolling)
		{
			return;
		}

		// A non-positive acceleration changes speed at once.
		speed = acceleration > 0f ? Mathf.MoveTowards(speed, targetSpeed, acceleration * Time.deltaTime) : targetSpeed;
		LastMoveVector = scrollDirection.normalized * speed * Time.deltaTime;
		foreach (Transform piece in pieces)
		{
			if (piece != null)
			{
				piece.localPosition += LastMoveVector;
			}
		}

		if (targetSpeed <= 0f && speed <= 0f)
		{
			scrolling = false;
			LastMoveVector = Vector3.zero;
			if (ActiveController == this)
			{
				ActiveController = null;
			}
			if (OnScrollingFinished != null)
			{
				OnScrollingFinished();
			}
		}
	}

	private void OnDestroy()
	{
		if (ActiveController == this)
		{
			ActiveController = null;
		}
	}
}
