using UnityEngine;

/// <summary>
/// Project base of the entity controllers, characters and effects. Its Unity messages are
/// virtual, so subclasses extend them and call the base.
/// </summary>
public class SmartMonoBehaviour : MonoBehaviour
{
	protected virtual void OnDisable()
	{
	}
}
