/*
 * Spins a prop transform about its local z axis at a fixed rate, and tags its name once on Awake.
 */
using UnityEngine;

public class BotPropHelper : MonoBehaviour
{
    protected bool propTransformRenamed = false;
    public Transform propTransform;
    public float propRotationSpeed = 1500f;

    private void Awake() {
        if (propTransform != null && !propTransformRenamed) {
            propTransformRenamed = true;
            // The flag keeps the suffix from being appended twice by this component.
            propTransform.name += "_Controlled";
        }
    }

    private void Update() {
        if (propTransform != null) {
            Vector3 euler = propTransform.localRotation.eulerAngles;
            // Degrees per second times frame time. At 1500 and 60 fps this adds 25 degrees per
            // frame.
            euler.z += (propRotationSpeed * Time.deltaTime);

            propTransform.localRotation = Quaternion.Euler(euler);
        }
    }
}
