/*
 * Moves a door between two local positions when a collider tagged "Player" enters its trigger.
 * Activate flips currentState and switches the listed colliders at once. It also starts a timer,
 * and Update then moves the transform from where it stood to the target over doorAnimateTime.
 * Start records the starting state, and ResetRuntime restores it. When isAnimated is set, Update
 * moves nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class Door : Activatable
{
	public enum DoorState
	{
		Opened,
		Closed
	}

	public Vector3 openPosition;

	public Vector3 closedPosition;

	public Collider[] colliderList;

	public float doorAnimateTime = 0.3f;

	public bool disableTriggerOnActivate = true;

	protected float doorAnimateTimer;

	protected Vector3 originalPos;

	public bool isReactivatable;

	private bool hasBeenActivated;

	private bool oldColliderState;

	public DoorState currentState;

	public bool isAnimated;

	private DoorState oldState;

	private List<bool> colliderStateList = new List<bool>();

	protected override void Start()
	{
		base.Start();
		// Only non-animated doors are placed and their colliders snapshotted here. Every door's state
		// and trigger are snapshotted. ResetRuntime restores from this snapshot.
		if (!isAnimated)
		{
			if (currentState == DoorState.Opened)
			{
				base.transform.localPosition = openPosition;
			}
			else
			{
				base.transform.localPosition = closedPosition;
			}
			for (int i = 0; i < colliderList.Length; i++)
			{
				colliderList[i].enabled = currentState == DoorState.Closed;
				colliderStateList.Add(colliderList[i].enabled);
			}
		}
		if (GetComponent<Collider>())
		{
			oldColliderState = GetComponent<Collider>().enabled;
		}
		oldState = currentState;
	}

	public override void Init()
	{
		base.Init();
		Start();
	}

	private void Update()
	{
		if (isActivated)
		{
			if (currentState == DoorState.Opened)
			{
				if (!isAnimated)
				{
					doorAnimateTimer += Time.deltaTime;
					// Example: with doorAnimateTime 0.3 and the timer at 0.15, the fraction is
					// 0.5, so the door is halfway. Clamp01 stops overshoot on the frame where the
					// timer passes 0.3.
					Vector3 openingPos = Vector3.Lerp(originalPos, openPosition, Mathf.Clamp01(doorAnimateTimer / doorAnimateTime));
					if (doorAnimateTimer >= doorAnimateTime)
					{
						isActivated = false;
						isDone = true;
						currentState = DoorState.Opened;
					}
					base.transform.localPosition = openingPos;
				}
			}
			else if (!isAnimated)
			{
				doorAnimateTimer += Time.deltaTime;
				Vector3 closingPos = Vector3.Lerp(originalPos, closedPosition, Mathf.Clamp01(doorAnimateTimer / doorAnimateTime));
				if (doorAnimateTimer >= doorAnimateTime)
				{
					isActivated = false;
					isDone = true;
					currentState = DoorState.Closed;
				}
				base.transform.localPosition = closingPos;
			}
		}
	}

	protected override void OnTriggerEnter(Collider obj)
	{
		// After the first activation, the door reacts again only if isReactivatable is set, until
		// ResetRuntime clears hasBeenActivated.
		if (!(obj.tag != "Player") && (isReactivatable || !hasBeenActivated))
		{
			Activate();
		}
	}

	public override void Activate()
	{
		// The move starts from the current position, so activating mid-move reverses from that
		// point instead of jumping.
		originalPos = base.transform.localPosition;
		doorAnimateTimer = 0f;
		if (currentState == DoorState.Opened)
		{
			currentState = DoorState.Closed;
		}
		else if (currentState == DoorState.Closed)
		{
			currentState = DoorState.Opened;
		}
		for (int i = 0; i < colliderList.Length; i++)
		{
			if (!(colliderList[i] == null))
			{
				// Colliders are enabled only while the door is closed, and they switch at the
				// start of the move, not at its end.
				colliderList[i].enabled = !(currentState == DoorState.Opened);
			}
		}
		if (disableTriggerOnActivate && GetComponent<Collider>())
		{
			GetComponent<Collider>().enabled = false;
		}
		isActivated = true;
		hasBeenActivated = true;
	}

	public override void Deactivate()
	{
		// Forwards to the base class only while a move is in progress.
		if (isActivated)
		{
			base.Deactivate();
		}
	}

	public override void ResetRuntime()
	{
		base.ResetRuntime();
		if (hasStarted)
		{
			// Checking both counts covers animated doors, whose list Start never fills, so none of
			// their colliders are restored.
			for (int i = 0; i < colliderList.Length && i < colliderStateList.Count; i++)
			{
				colliderList[i].enabled = colliderStateList[i];
			}
			currentState = oldState;
			if (GetComponent<Collider>())
			{
				GetComponent<Collider>().enabled = oldColliderState;
			}
			if (oldState == DoorState.Opened)
			{
				base.transform.localPosition = openPosition;
			}
			else
			{
				base.transform.localPosition = closedPosition;
			}
		}
		hasBeenActivated = false;
	}
}
