/*
 * Moves the menu camera between its starting position and a zoom target. Each zoom or unzoom call
 * records the camera's current position and starts a countdown. LateUpdate, which does nothing
 * while FreezeCamera is set, then blends from that recorded position toward the target and freezes
 * again when the countdown ends. Init must run first, because it captures the starting position.
 * Neither zoom method clears FreezeCamera, so callers must clear it for a transition to move.
 */
using UnityEngine;

public class MenuCameraManager : MonoBehaviour
{
	public delegate void OnCameraZoom();
	public static event OnCameraZoom OnCameraZoomComplete;
	
	public Transform meshAnchorParent;
	
	protected Vector3 zoomOffset = Vector3.zero;
	protected float transitionTime;
	protected float cameraTransitionTime;
	
	protected Vector3 initialPos;

	protected Vector3 lastOffset;
	protected Vector3 lastPosition;
	protected Quaternion lastRotation;
	
	protected Camera menuCam = null;
	public bool FreezeCamera { get; set; }
	
	public void Init ()
	{
		FreezeCamera = true;
		
		menuCam = gameObject.GetComponent<Camera>();
		if(menuCam)
			initialPos = menuCam.transform.position;
		
		gameObject.SetActive(false);
		meshAnchorParent.gameObject.SetActive(false);
	}
	
	public void ZoomCameraToPosition(Vector3 zoomPos, float cameraZoomTime, OnCameraZoom callback)
	{
		lastOffset = menuCam.transform.position;
		lastPosition = transform.position;
		lastRotation = menuCam.transform.rotation;
		
		// zoomPos is used directly as the target camera position, not added to anything.
		zoomOffset = zoomPos;
		// A listener being present is what makes LateUpdate aim at zoomOffset instead of
		// initialPos.
		OnCameraZoomComplete += callback;
		transitionTime = cameraTransitionTime = cameraZoomTime;
	}
	
	public void UnzoomCamera(float cameraZoomTime)
	{
		lastOffset = menuCam.transform.position;
		lastPosition = transform.position;
		lastRotation = menuCam.transform.rotation;
		
		transitionTime = cameraTransitionTime = cameraZoomTime;
		// Dropping every listener makes LateUpdate aim back at initialPos.
		OnCameraZoomComplete = null;
	}
	
	//This is only used for our very special menu camera
	protected void LateUpdate()
	{
		if(FreezeCamera)
			return;
		
		Vector3 targetPos = initialPos;
		Quaternion targetRotation = Quaternion.Euler(0f, 0f, 0f);
		
		if(transitionTime > 0f)
		{	
			// Clamped at zero so the blend factor below never goes negative.
			transitionTime = Mathf.Clamp(transitionTime - Time.unscaledDeltaTime, 0f, 100f);
			
			if(OnCameraZoomComplete != null)
			{
				targetPos = zoomOffset;
				if(transitionTime <= 0f)
				{
					// Fires in the frame the countdown reaches zero, and the event is then cleared
					// so it runs once.
					OnCameraZoomComplete();
					OnCameraZoomComplete = null;
				}
			}
			
			// lerp falls from 1 to 0, so the camera starts at lastOffset and ends on the target.
			// For example, with a 0.5s zoom and 0.25s left, lerp is 0.5 and the camera sits
			// halfway.
			float lerp = transitionTime / cameraTransitionTime;
			
			targetPos = Vector3.Lerp(targetPos, lastOffset, lerp);
			
			if(transitionTime <= 0f)
			{
				FreezeCamera = true;
			}
		}
		
		if(menuCam != null)
		{
			// Rotation is reset to identity on every frame the camera is not frozen.
			menuCam.transform.rotation = targetRotation;
			menuCam.transform.position = targetPos;
		}
	}
}
