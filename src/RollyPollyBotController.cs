using UnityEngine;

/// <summary>
/// Bot that rolls up into a ball. Rolled up (closed) it is moved by its rigidbody's physics
/// instead of its character controller.
/// </summary>
public class RollyPollyBotController : NPCController
{
	public bool IsInRigidBodyMode
	{
		get
		{
			Rigidbody body = GetComponent<Rigidbody>();
			return body != null && !body.isKinematic;
		}
	}
}
