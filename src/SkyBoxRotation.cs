/*
 * Moves a skybox element around the player camera to give it parallax. Start stores the element's
 * offset from the camera in polar form, using the first component as the angle and the second as
 * the radius. It also stores the starting angle and local rotation. Each PostCameraUpdate turns
 * camera movement, plus the active scrolling controller's last move, into a horizontal screen
 * shift. That shift advances the angle, and the element is rotated to match and, when it has a
 * radius, moved around the camera.
 */
using UnityEngine;

public class SkyBoxRotation : MonoBehaviour 
{
    protected PlayerController player = null;
    protected CameraController camVol = null;
    protected Camera playerCam = null;

    protected Vector3 lastPlayerPos;

    protected Vector2 polar;
    protected float initialTheta;

    protected Quaternion initialRotation;
    public float scaleOfSkyBox = 1f;

	// Use this for initialization
	void Start () 
    {
        player = GetComponentInParent<PlayerController>();
        if (player != null)
        {
            playerCam = player.gameObject.GetComponentInChildren<Camera>();
        }

        // Without a player and camera, none of the state is set up, and PostCameraUpdate returns
        // early because playerCam stays null.
        if (player == null || playerCam == null)
        {
            return;
        }
        camVol = player.GetComponent<CameraController>();

        lastPlayerPos = playerCam.transform.position;

	    polar = MathUtils.ConvertToPolar(transform.position - lastPlayerPos);
        initialTheta = polar.x;
        initialRotation = transform.localRotation;
	}

    public void PostCameraUpdate(Quaternion controllerCorrectiveOrientation)
    {
        if (playerCam == null || camVol == null || camVol.CurrentCameraVolume == null)
        {
            return;
        }

        CameraVolume.CameraConstraintType constraintType = camVol.CurrentCameraVolume.cameraConstraintType;
        float thetaMove = 0;

        // In Cylinder and Y_Plane volumes the angle does not advance, so only the corrective
        // camera orientation affects the rotation.
        if (constraintType == CameraVolume.CameraConstraintType.Cylinder || constraintType == CameraVolume.CameraConstraintType.Y_Plane)
        {
            thetaMove = 0;
        }
        else
        {    
            Vector3 controllerPosMove = (playerCam.transform.position - lastPlayerPos);
            // The scrolling controller's last local move is converted to world space and added, so
            // scrolled distance shifts the sky the same way camera travel does.
            if (ScrollingGeometryController.ActiveController != null)
            {
                controllerPosMove += ScrollingGeometryController.ActiveController.transform.localToWorldMatrix.MultiplyVector(ScrollingGeometryController.ActiveController.LastMoveVector); 
            }
            thetaMove = camVol.GetScreenMoveDir(controllerPosMove).x;
        }


        // With a near-zero radius the shift is divided by a fixed 100 instead of the radius, which
        // avoids dividing by zero, and the position is left alone.
        if (polar.y <= 0.00001f)
        {
            polar.x += scaleOfSkyBox * thetaMove / 100f;
            float theta = initialTheta - polar.x;
            transform.localRotation = Quaternion.Euler(0, Mathf.Rad2Deg * theta, 0) * controllerCorrectiveOrientation * initialRotation;
        }
        else
        {
            // The screen shift divided by the radius gives the angle change. For example, a shift
            // of 2 at radius 50 with scale 1 adds 0.04 rad.
            polar.x += scaleOfSkyBox * thetaMove/polar.y;
            float theta = initialTheta - polar.x;
            // Rotates by the negated angle change about Y, in degrees, layered over the corrective
            // camera orientation and the initial local rotation.
            transform.localRotation = Quaternion.Euler(0, Mathf.Rad2Deg * theta, 0) * controllerCorrectiveOrientation * initialRotation;
            transform.position = playerCam.transform.position + MathUtils.ConvertFromPolar(polar);
        }

        // Saved on every call so that the next call measures only the camera movement since this
        // one.
        lastPlayerPos = playerCam.transform.position;

    }
}
