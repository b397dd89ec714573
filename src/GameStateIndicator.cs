using UnityEngine;

/// <summary>
/// A marker that rides on an object (at one of its sockets) and shows that object's state
/// through its animator; ApplyDefaultState puts it back to defaultState.
/// </summary>
public class GameStateIndicator : MonoBehaviour
{
	public string defaultState = string.Empty;

	/// <summary>
	/// Parents the indicator to the socket of target, or to target itself when it has no such
	/// socket.
	/// </summary>
	public void Attach(GameObject target, Socket socket)
	{
		if (target == null)
		{
			return;
		}

		Transform parent = SceneUtils.GetSocket(target.transform, socket);
		if (parent == null)
		{
			parent = target.transform;
		}

		transform.SetParent(parent, false);
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
	}

	public void ApplyDefaultState()
	{
		Animator animator = GetComponentInChildren<Animator>();
		if (animator != null && !string.IsNullOrEmpty(defaultState))
		{
			animator.Play(defaultState);
		}
	}
}
