/*
 * Starts a camera shake coroutine on the NPC's controller and returns Success on the same frame.
 * Every interval, the coroutine shakes the camera with an intensity that fades with the player's
 * distance from the NPC, until the duration runs out or the NPC dies or is gone.
 */
using System.Collections;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController"), TaskDescription("Shakes the camera")]
	public class CameraShake : NPCAction
	{
		public SharedFloat maxDistance = (SharedFloat)20.0f;
		public SharedFloat intensity = (SharedFloat)0.025f;
		public SharedFloat decay = (SharedFloat)0.3f;
		public SharedFloat interval = (SharedFloat)0.1f;
		public SharedFloat duration = (SharedFloat)0.5f;

		public override TaskStatus OnUpdate()
		{
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			if (npcController != null)
			{
				// The coroutine is owned by the controller, so it keeps running after this task
				// has returned Success.
				npcController.StartCoroutine(ProcessCameraShake());
			}

			return TaskStatus.Success;
		}

		public IEnumerator ProcessCameraShake()
		{
			float fullTimer = duration.Value;
			while (fullTimer > 0.0f)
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
					float distance = Vector3.Distance(npcController.transform.position, player.transform.position);
					// Example: intensity 0.025 and maxDistance 20, with the player 10 units away,
					// gives 0.0125; at 20 units or more it gives 0.
					float newIntensity = Mathf.Lerp(intensity.Value, 0.0f, Mathf.Clamp01(distance / maxDistance.Value));
					CameraController.Instance.Shake(newIntensity, decay.Value);
				}

				// The floor of 0.01 keeps the inner loop running at least one frame, so fullTimer
				// keeps going down even when interval is 0.
				float intervalTimer = Mathf.Max(interval.Value, 0.01f);
				while (intervalTimer > 0.0f)
				{
					if (npcController == null || npcController.IsDead)
					{
						yield break;
					}

					intervalTimer -= Time.deltaTime;
					// fullTimer is only checked between intervals, so the shake can run up to one
					// interval past duration.
					fullTimer -= Time.deltaTime;
					yield return null;
				}
			}
		}
	}
}
