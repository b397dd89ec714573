/*
 * Logs an error, with the object as context, on OnEnable while the GameObject is active itself,
 * and on OnDisable when the GameObject itself has been deactivated.
 */
using UnityEngine;

public class GameObjectStateTracker : MonoBehaviour
{
    public void OnEnable()
    {
        if (this.enabled && this.gameObject.activeSelf)
        {
            Debug.LogError("Game object enabled: " + this.gameObject.name, this.gameObject);
        }
    }

    public void OnDisable()
    {
        if (this.enabled && !this.gameObject.activeSelf)
        {
            Debug.LogError("Game object disabled: " + this.gameObject.name, this.gameObject);
        }
    }
}
