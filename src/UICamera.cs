using UnityEngine;

/// <summary>
/// Marks the camera that draws the UI; effects are moved in front of it (SceneUtils.MoveToUICamera).
/// </summary>
public class UICamera : MonoBehaviour
{
	public static UICamera Instance { get; protected set; }

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
