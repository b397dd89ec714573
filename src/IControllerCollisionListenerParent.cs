using UnityEngine;

/// <summary>
/// Receiver of a ControllerCollisionListener's enter, stay and exit calls. Only events it
/// validates are reported.
/// </summary>
public interface IControllerCollisionListenerParent
{
	bool ValidateControllerCollisionEvent(EntityControllerBase controller, ControllerColliderHit hit);
	void OnControllerCollisionEnter(EntityControllerBase controller, ControllerColliderHit hit);
	void OnControllerCollisionStay(EntityControllerBase controller, ControllerColliderHit hit);
	void OnControllerCollisionExit(EntityControllerBase controller, ControllerColliderHit hit);
}
