/*
 * When the player enters the trigger, the checkpoint announces itself through a static event with
 * its time bonus and marks itself activated. It plays a random sound, sets the player's respawn
 * point, starts its light effect once, and adds mission time outside campaign mode. It then
 * toggles each listed Activatable and collider. ResetRuntime restores the collider states captured
 * at Start and ignores triggers for half a second, until the delayed reset re-enables the
 * checkpoint's own collider.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
	public float missionTimerAdd = 30f;

	public Activatable[] activateList;

	public Transform spawnLocation;

	public Collider[] colliderList;

	public AudioClip[] soundEffects;

	public bool disableAfterUse = true;

	public VfxManager lightFx;

	public bool isActivated;

	private bool isResetting;

	private List<bool> colliderOldState = new List<bool>();

	private VfxManager lightFXInst;

	protected bool hasStarted;

	/// <summary>
	/// Static, so a single handler list is shared by every checkpoint; the event accessors only
	/// wrap it.
	/// </summary>
	private static OnCheckpointEnterDelegate checkpointEnterHandlers;

	public static event OnCheckpointEnterDelegate OnCheckpointEnterEvent
	{
		add
		{
			checkpointEnterHandlers += value;
		}
		remove
		{
			checkpointEnterHandlers -= value;
		}
	}

	private void Start()
	{
		for (int i = 0; i < colliderList.Length; i++)
		{
			colliderOldState.Add(colliderList[i].enabled);
		}
		hasStarted = true;
	}

	private void OnTriggerEnter(Collider obj)
	{
		if (isResetting)
		{
			return;
		}
		if (obj.tag == "Player")
		{
			if (checkpointEnterHandlers != null)
			{
				checkpointEnterHandlers.Invoke(base.gameObject, missionTimerAdd);
			}
			isActivated = true;
			if (soundEffects.Length > 0)
			{
				AudioSource.PlayClipAtPoint(soundEffects[UnityEngine.Random.Range(0, soundEffects.Length)], Vector3.zero);
			}
			if (spawnLocation)
			{
				// Assumes the entering object tagged Player carries a PlayerController.
				obj.GetComponent<PlayerController>().spawnLocation = spawnLocation;
			}
			if (disableAfterUse)
			{
				GetComponent<Collider>().enabled = false;
			}
			if (lightFx != null && lightFXInst == null)
			{
				lightFXInst = (VfxManager)UnityEngine.Object.Instantiate(lightFx, Vector3.zero, Quaternion.identity);
				lightFXInst.StartFx(0f, base.transform, null);
			}
			// Time is added only when GameMode is not CAMPAIGN and the game is RUNNING. Handlers
			// still receive missionTimerAdd either way.
			if (Level.Instance.GameMode != GameMode.CAMPAIGN && GameManager.Instance.CurrentGameState == GameManager.GameState.RUNNING)
			{
				GameManager.Instance.MissionTimer += missionTimerAdd;
			}
			for (int i = 0; i < activateList.Length; i++)
			{
				if (activateList[i] != null)
				{
					// Each target is flipped rather than forced on, so one that is already active
					// gets deactivated.
					if (!activateList[i].isActivated)
					{
						activateList[i].Activate();
					}
					else
					{
						activateList[i].Deactivate();
					}
				}
			}
			for (int j = 0; j < colliderList.Length; j++)
			{
				if (colliderList[j] != null)
				{
					// Colliders are toggled too, so a checkpoint entered twice with
					// disableAfterUse off returns them to their earlier state.
					if (colliderList[j].enabled)
					{
						colliderList[j].enabled = false;
					}
					else
					{
						colliderList[j].enabled = true;
					}
				}
			}
		}
	}

	public void ResetRuntime()
	{
		isResetting = true;
		// Runs on GameManager so the half-second wait does not depend on this object's coroutines.
		GameManager.Instance.StartCoroutine(DelayedReset(0.5f));
		if (lightFXInst != null)
		{
			UnityEngine.Object.Destroy(lightFXInst.gameObject);
		}
		if (hasStarted)
		{
			for (int i = 0; i < colliderList.Length; i++)
			{
				// colliderOldState is indexed in step with colliderList, so the list must keep its
				// length after Start.
				colliderList[i].enabled = colliderOldState[i];
			}
		}
		isActivated = false;
	}

	private IEnumerator DelayedReset(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (this != null)
		{
			// The own collider is re-enabled only when disableAfterUse is set, since only then did
			// entry turn it off.
			if (GetComponent<Collider>() != null && disableAfterUse)
			{
				GetComponent<Collider>().enabled = true;
			}
			isResetting = false;
		}
	}
}
