/*
 * Shakes the camera over and over while the buff is active, with a strength that falls off with
 * distance from the player. Apply restarts a named coroutine, Remove stops it, and per-interval
 * updates do nothing. On each tick the coroutine looks up the player, scales the intensity by
 * distance, calls the camera controller's Shake, and then waits interval seconds. The four tuning
 * values round-trip through ToJSON and FromJSON.
 */
using System.Collections.Generic;
using UnityEngine;

public class BufCameraShake : BufBase
{
	public float maxDistance = 20;
	public float intensity = 0.1f;
	public float decay = 0.1f;
	public float interval = 0.2f;

	#region JSON
	public override JSONObject ToJSON()
	{
		JSONObject bufJSON = base.ToJSON();
		
		bufJSON.AddField("maxDistance", maxDistance);
		bufJSON.AddField("intensity", intensity);
		bufJSON.AddField("decay", decay);
		bufJSON.AddField("interval", interval);
		
		return bufJSON;
	}
	
	public override void FromJSON(JSONObject bufJSON, bool fetchingStats = false)
	{
		base.FromJSON(bufJSON, fetchingStats);
		
		// Only keys present in the JSON are overwritten; any field whose key is missing keeps its
		// current value.
		for (int i = 0; i < bufJSON.list.Count; ++i)
		{
			string key = bufJSON.keys[i];
			JSONObject temp = bufJSON.list[i];

			if ("maxDistance" == key)
			{
				maxDistance = temp.n;
			}
			else if ("intensity" == key)
			{
				intensity = temp.n;
			}
			else if ("decay" == key)
			{
				decay = temp.n;
			}
			else if ("interval" == key)
			{
				interval = temp.n;
			}
		}
	}
	#endregion

	public override void Apply(BufBaseState baseState, bool everApplied)
	{
		// Stopping first keeps a reapplied buff from running two shake loops at once.
		StopCoroutine("ApplyCameraShake");
		StartCoroutine("ApplyCameraShake");
	}
	
	public override void ApplyInterval(BufBaseState state, float percentNow, float percentPrev)
	{
		// don't do anything here, we'll do everything on our coroutines, non-justified updates, etc
	}
	
	public override void Remove(BufBaseState state, float percent, bool final)
	{
		StopCoroutine("ApplyCameraShake");
	}

	protected System.Collections.IEnumerator ApplyCameraShake()
	{
		while (true)
		{
			PlayerController player = null;
			
			if (GameManager.Instance != null)
			{
				player = GameManager.Instance.Player;
			}
			else if (MenuManager.Instance != null)
			{
				player = MenuManager.Instance.Player;
			}
			
			if (player != null && CameraController.Instance != null)
			{
				float distance = Vector3.Distance(gameObject.transform.position, player.transform.position);
				// Intensity falls linearly to zero at maxDistance: with intensity 0.1, maxDistance
				// 20 and the player 5 away, t is 0.25 and the shake is 0.075; at 20 or beyond it
				// is 0.
				float newIntensity = Mathf.Lerp(intensity, 0.0f, Mathf.Clamp01(distance / maxDistance));
				
				CameraController.Instance.Shake(newIntensity, decay);
			}
			
			yield return new WaitForSeconds(interval);
		}
	}
}
