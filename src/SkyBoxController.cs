/*
 * Keeps a skybox object counter-rotated against the player camera's local rotation. Start finds
 * the parent PlayerController, its child Camera and every SkyBoxRotation under that camera, noting
 * the one on this same object. PostCameraUpdate hands the inverse camera rotation to that base
 * rotator, or applies it to this transform if there is none. It gives every other rotator the
 * identity rotation. LateUpdate then removes roll.
 */
using UnityEngine;

public class SkyBoxController : MonoBehaviour 
{
    protected PlayerController player = null;
    protected Camera playerCam = null;

    protected SkyBoxRotation[] rotators;
    protected SkyBoxRotation baseRotator;

	private void Start ()
    {
        player = GetComponentInParent<PlayerController>();
        if (player != null)
        {
            playerCam = player.gameObject.GetComponentInChildren<Camera>();
            rotators = playerCam.GetComponentsInChildren<SkyBoxRotation>();
            baseRotator = null;
            foreach (SkyBoxRotation rotator in rotators)
            {
                // The rotator sharing this object becomes the base and is the only one that
                // receives the corrective rotation.
                if (rotator.gameObject == gameObject)
                {
                    baseRotator = rotator;
                }
            }
            
	    }
    }
	
    public void PostCameraUpdate()
    {
        // The inverse of the camera's local rotation cancels its turning, so the sky keeps its
        // orientation relative to the camera's parent.
        Quaternion controllerCorrectiveOrientation = Quaternion.Inverse(playerCam.transform.localRotation);

        if (baseRotator)
        {
            baseRotator.PostCameraUpdate(controllerCorrectiveOrientation);
        }
        else
        {
            transform.localRotation = controllerCorrectiveOrientation;
        }

        foreach (SkyBoxRotation rotator in rotators)
        {
            if (rotator == baseRotator)
            {
                // The base rotator has already been updated above, so it is skipped here.
                continue;
            }
            rotator.PostCameraUpdate(Quaternion.identity);
        }
    }

    public void LateUpdate()
    {
        Vector3 eulers = transform.eulerAngles;
        // Setting the Z Euler angle to zero each frame strips any roll from the skybox.
        transform.eulerAngles = new Vector3(eulers.x, eulers.y, 0f);
    }
}
