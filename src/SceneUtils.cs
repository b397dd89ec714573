using UnityEngine;
using Xft;

/// <summary>
/// Helpers over the scene hierarchy. A socket is a descendant transform named after its Socket
/// value (e.g. "HAND_R").
/// </summary>
public static class SceneUtils
{
	// Searches the component's own object first, then its ancestors, active or not.
	public static T GetComponentInParent<T>(Component start)
	{
		for (Transform t = (start != null) ? start.transform : null; t != null; t = t.parent) {
			T found = t.GetComponent<T>();
			if (found != null) {
				return found;
			}
		}
		return default(T);
	}

	// Searches the component's own object and all its descendants, inactive ones included.
	public static T GetComponentInChildren<T>(Component start)
	{
		if (start == null) {
			return default(T);
		}
		T[] found = start.GetComponentsInChildren<T>(true);
		return (found.Length > 0) ? found[0] : default(T);
	}

	/// <summary>
	/// "Bot(Clone)" and "Bot (2)" both give "Bot": the suffixes Instantiate and duplicating add.
	/// </summary>
	public static string RemoveInstanceArtifactsFromName(string name)
	{
		if (name == null) {
			return null;
		}
		string result = name.Replace("(Clone)", "").Trim();
		if (result.EndsWith(")")) {
			int open = result.LastIndexOf(" (");
			int number;
			if (open >= 0 && int.TryParse(result.Substring(open + 2, result.Length - open - 3), out number)) {
				result = result.Substring(0, open);
			}
		}
		return result.Trim();
	}

	public static Transform GetChildByName(Transform parent, string name, bool recursive)
	{
		if (parent == null) {
			return null;
		}
		for (int i = 0; i < parent.childCount; i++) {
			Transform child = parent.GetChild(i);
			if (child.name == name) {
				return child;
			}
		}
		if (recursive) {
			for (int i = 0; i < parent.childCount; i++) {
				Transform found = GetChildByName(parent.GetChild(i), name, true);
				if (found != null) {
					return found;
				}
			}
		}
		return null;
	}

	// The transform's descendant for the socket, or null (always null for Socket.None).
	public static Transform GetSocket(Transform owner, Socket socket)
	{
		if (owner == null || socket == Socket.None) {
			return null;
		}
		return GetChildByName(owner, socket.ToString(), true);
	}

	// Parents child to the socket at its origin; false when the owner has no such socket.
	public static bool AttachToSocket(Transform owner, Socket socket, Transform child)
	{
		Transform socketTransform = GetSocket(owner, socket);
		if (socketTransform == null || child == null) {
			return false;
		}
		child.SetParent(socketTransform, false);
		child.localPosition = Vector3.zero;
		child.localRotation = Quaternion.identity;
		return true;
	}

	// Moves the object to the socket's position and rotation without parenting it.
	public static bool PositionAtSocket(Transform owner, Socket socket, Transform target)
	{
		Transform socketTransform = GetSocket(owner, socket);
		if (socketTransform == null || target == null) {
			return false;
		}
		target.position = socketTransform.position;
		target.rotation = socketTransform.rotation;
		return true;
	}

	public static void ApplyLayer(Transform root, int layer)
	{
		if (root == null) {
			return;
		}
		root.gameObject.layer = layer;
		for (int i = 0; i < root.childCount; i++) {
			ApplyLayer(root.GetChild(i), layer);
		}
	}

	// Sets the local scale so that the world scale is the given value on every axis.
	public static void ForceGlobalScale(Transform t, float scale)
	{
		if (t == null) {
			return;
		}
		Vector3 parentScale = (t.parent != null) ? t.parent.lossyScale : Vector3.one;
		t.localScale = new Vector3(
			(parentScale.x != 0f) ? scale / parentScale.x : scale,
			(parentScale.y != 0f) ? scale / parentScale.y : scale,
			(parentScale.z != 0f) ? scale / parentScale.z : scale);
	}

	public static bool IsBehaviourActive(EffectLayer behaviour)
	{
		return behaviour != null && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Moves an object seen by the main camera into the UI camera's view: updatePosition keeps its
	/// place on screen, updateParent puts it under the UI camera. Either way it goes to the UI layer.
	/// </summary>
	public static void MoveToUICamera(Transform t, bool updatePosition, bool updateParent)
	{
		if (t == null || UICamera.Instance == null) {
			return;
		}
		Camera uiCamera = UICamera.Instance.GetComponent<Camera>();
		if (uiCamera == null) {
			return;
		}
		if (updatePosition && Camera.main != null) {
			Vector3 viewportPos = Camera.main.WorldToViewportPoint(t.position);
			t.position = uiCamera.ViewportToWorldPoint(viewportPos);
		}
		if (updateParent) {
			t.SetParent(uiCamera.transform, true);
		}
		ApplyLayer(t, LayerMask.NameToLayer("UI"));
	}
}
