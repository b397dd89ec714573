/*
 * Tracks which CameraVolume an object is in and converts between 2D screen-space movement and 3D
 * world movement according to that volume's constraint: an X, Z or Y plane, or a cylinder. Volumes
 * are found either through trigger callbacks or by scanning the shared static list in
 * UpdateCameraVolume. OnCameraVolumeEnter keeps the set of overlapping volumes and chooses the
 * current one by level-segment order, priority or validity. OnTriggerExit falls back to the
 * highest-priority volume that remains. Switching to a new volume goes through
 * TransitionToNewCameraVolume, which raises OnCameraVolumeChanged; clearing the current volume to
 * null does not.
 */
using UnityEngine;
using System.Collections.Generic;

// controls how the camera works for PlayerControllers
public partial class CameraVolumeController : MonoBehaviour 
{
	#region Public Attributes
	/// <summary>
	/// Shared by every controller. UpdateCameraVolume scans it from the end, so later entries are
	/// entered first, and GetCameraVolumeForPoint searches all of it.
	/// </summary>
	public static List<CameraVolume> allCameraVolumes = new List<CameraVolume>();
	#endregion

	#region Protected Attributes
	/// <summary>
	/// Volumes the object currently overlaps; OnCameraVolumeEnter refuses duplicates, so each
	/// volume appears at most once.
	/// </summary>
	protected List<CameraVolume> currentCameraVolumes = new List<CameraVolume>();
	/// <summary>
	/// Set in Init; when true, UpdateCameraVolume also accepts a volume whose bounds merely
	/// intersect this object's collider bounds.
	/// </summary>
	protected bool isPlayerController = false;
	protected CameraVolume currentCameraVolume = null;

	/// <summary>
	/// Invoked with (old, new); old is null on the first assignment or after
	/// ForceToNewCameraVolume.
	/// </summary>
	public event OnCameraVolumeChangedHandler OnCameraVolumeChanged;
	#endregion

	#region Public Methods
	// Use this for initialization
	protected virtual void Start ()
	{
		Init();
	}

	public virtual void Init()
	{
		isPlayerController = GetComponent<PlayerController>() != null;

		// Skips the scan if a volume was already assigned, for example by a trigger that fired
		// before Start.
		if (CurrentCameraVolume == null)
		{
			UpdateCameraVolume();
		}
	}

	public Quaternion GetForwardFacing(Vector3 forPosition)
	{
		if (!HasActiveCameraVolume)
		{
			return Quaternion.identity;
		}

		// Returns a yaw-only rotation giving the forward facing on the constraint: identity or 180
		// for X_Plane, plus or minus 90 for Z_Plane, the volume's roll for Y_Plane, and a tangent
		// for the cylinder.
		switch (currentCameraVolume.cameraConstraintType)
		{
		case CameraVolume.CameraConstraintType.X_Plane:
			if (currentCameraVolume.cameraConstraintInverted)
			{
				return Quaternion.AngleAxis(180.0f, Vector3.up);
			}
			else 
			{
				return Quaternion.identity;
			}
		case CameraVolume.CameraConstraintType.Z_Plane:
			if (currentCameraVolume.cameraConstraintInverted)
			{
				return Quaternion.AngleAxis(90, Vector3.up);
			}
			else 
			{
				return Quaternion.AngleAxis(-90, Vector3.up);
			}
		case CameraVolume.CameraConstraintType.Y_Plane:
			if (currentCameraVolume.cameraConstraintInverted)
			{
				return Quaternion.AngleAxis(-currentCameraVolume.GetCameraRollInDegrees(), Vector3.up);
			}
			else
			{
				return Quaternion.AngleAxis(currentCameraVolume.GetCameraRollInDegrees(), Vector3.up);
			}
		case CameraVolume.CameraConstraintType.Cylinder:
			// Horizontal direction from the cylinder axis to the position. For example, at (5,0,0)
			// around an axis at the origin, LookRotation gives 90 degrees of yaw, and the extra
			// -90 brings it to identity, facing +Z, which is tangent to the circle there.
			Vector3 toForFacing = forPosition - currentCameraVolume.GetAlignmentPosition();
			toForFacing.y = 0.0f;
			toForFacing.Normalize();

			if (currentCameraVolume.cameraConstraintInverted)
			{
				toForFacing *= -1;
			}

			// A position directly on the axis normalizes to a zero vector, so this check keeps a
			// zero vector away from LookRotation.
			if (toForFacing.sqrMagnitude > 0.01f)
			{
				return Quaternion.AngleAxis(-90, Vector3.up) * Quaternion.LookRotation(toForFacing);
			}
			else
			{
				return Quaternion.identity;
			}
		}

		return Quaternion.identity;
	}
	
	public Vector2 GetScreenMoveDir(Vector3 moveDir)
	{
		if (!HasActiveCameraVolume)
		{
			// With no volume, the cast keeps x and y and drops z.
			return (Vector2)moveDir;
		}

		return GetScreenMoveDir(this.transform.position, moveDir, CurrentCameraVolume);
	}

	/// <summary>
	/// Inverse of the static GetWorldMove: it undoes the volume's roll, then picks the two world
	/// axes lying on the constraint surface. camVol must not be null, and an unlisted constraint
	/// type yields zero.
	/// </summary>
	public static Vector2 GetScreenMoveDir(Vector3 startPos, Vector3 moveDir, CameraVolume camVol)
	{
		Vector2 screenMoveDir = Vector2.zero;
		
		switch (camVol.cameraConstraintType)
		{
		case CameraVolume.CameraConstraintType.X_Plane:
		{
			Vector3 rotatedMoveDir = Quaternion.Euler(camVol.GetCameraRollInDegrees(), 0, 0) * moveDir;
			screenMoveDir.y = rotatedMoveDir.y;
			
			if (camVol.cameraConstraintInverted)
			{
				screenMoveDir.x = -rotatedMoveDir.z;
			}
			else
			{
				screenMoveDir.x = rotatedMoveDir.z;
			}
		}
			break;
		case CameraVolume.CameraConstraintType.Z_Plane:
		{
			Vector3 rotatedMoveDir = Quaternion.Euler(0, 0, camVol.GetCameraRollInDegrees()) * moveDir;
			screenMoveDir = rotatedMoveDir;
			
			if (!camVol.cameraConstraintInverted)
			{
				screenMoveDir.x *= -1;
			}
		}
			break;
		case CameraVolume.CameraConstraintType.Cylinder:
			// Vertical movement passes straight through. The horizontal length becomes screen x,
			// signed by comparing it with the world direction of a one-unit screen-right step at
			// startPos. For example, (3,2,4) gives a horizontal length of 5, so the result is
			// (5,2) or (-5,2). Any radial part is counted in that length as well.
			screenMoveDir.y = moveDir.y;
			moveDir.y = 0.0f;
			
			Vector3 worldRight = GetWorldMove(startPos, new Vector2(1, 0), 1, camVol);
			float rightDot = Vector3.Dot(moveDir, worldRight);
			bool movingInRightDirection = rightDot > 0;
			screenMoveDir.x = moveDir.magnitude * (movingInRightDirection ? 1 : -1);
			break;
		case CameraVolume.CameraConstraintType.Y_Plane:
		{
			Vector3 rotatedMoveDir = Quaternion.Euler(0, -camVol.GetCameraRollInDegrees(), 0) * moveDir;
			screenMoveDir.x = rotatedMoveDir.x;
			screenMoveDir.y = rotatedMoveDir.z;
			
			if (camVol.cameraConstraintInverted)
			{
				screenMoveDir.x *= -1;
			}
		}
			break;
		}
		
		return screenMoveDir;
	}

	public Vector3 GetWorldMove(Vector2 moveDir, float moveDist = 1f)
	{
		// With no volume, the implicit conversion puts the screen vector in world x,y with z = 0.
		if (!HasActiveCameraVolume)
		{
			return moveDir * moveDist;
		}

		return GetWorldMove(this.transform.position, moveDir, moveDist, CurrentCameraVolume);
	}
	
	/// <summary>
	/// Maps screen x/y onto the constraint surface, applies the inverted flag, then rotates by the
	/// volume's roll. The plane cases scale the result by moveDist.
	/// </summary>
	public static Vector3 GetWorldMove(Vector3 startPos, Vector2 moveDir, float moveDist, CameraVolume camVol)
	{
		Vector3 worldMove = Vector3.zero;
		bool inverted = camVol.cameraConstraintInverted;
		
		switch (camVol.cameraConstraintType)
		{
		case CameraVolume.CameraConstraintType.X_Plane:
			worldMove.x = 0.0f;
			worldMove.y = moveDir.y;
			worldMove.z = moveDir.x;
			if (inverted)
			{
				worldMove.z *= -1;
			}
			
			worldMove = Quaternion.Euler(-camVol.GetCameraRollInDegrees(), 0, 0) * worldMove;
			return worldMove * moveDist;
		case CameraVolume.CameraConstraintType.Z_Plane:
			worldMove.x = moveDir.x;
			worldMove.y = moveDir.y;
			worldMove.z = 0.0f;
			if (!inverted)
			{
				worldMove.x *= -1;
			}
			
			worldMove = Quaternion.Euler(0, 0, -camVol.GetCameraRollInDegrees()) * worldMove;
			return worldMove * moveDist;
		case CameraVolume.CameraConstraintType.Y_Plane:
			worldMove.x = moveDir.x;
			worldMove.y = 0.0f;
			worldMove.z = moveDir.y;
			if (inverted)
			{
				worldMove.x *= -1;
			}
			
			worldMove = Quaternion.Euler(0, camVol.GetCameraRollInDegrees(), 0) * worldMove;
			return worldMove * moveDist;
		case CameraVolume.CameraConstraintType.Cylinder:
		{
			worldMove.y = moveDir.y * moveDist;
			Vector3 cylinderAlignPos = camVol.GetAlignmentPosition();
			// The code treats polarMove.x as the angle and polarMove.y as the radius, so dividing
			// the arc distance by the radius gives the angle step. At radius 5, a move of 2.5 adds
			// 0.5 to the angle.
			Vector2 polarMove = MathUtils.ConvertToPolar(startPos - cylinderAlignPos);
			float angleMove = moveDir.x * moveDist;
			if (inverted)
			{
				angleMove *= -1;
			}
			
			// Only apply the move if it will be meaningful
			if (!Mathf.Approximately(polarMove.y, 0))
			{
				polarMove.x += angleMove / polarMove.y;
				Vector3 finalPos = MathUtils.ConvertFromPolar(polarMove);
				finalPos += cylinderAlignPos;
				// Resetting y keeps the vertical movement only in worldMove.y; the horizontal part
				// is the chord between the old and new points on the circle.
				finalPos.y = startPos.y;
				worldMove += finalPos - startPos;
			}
		}
			
			return worldMove;
		}
		
		return worldMove;
	}

	/// <summary>
	/// Snaps a point onto the volume's surface. The X/Z planes pass through the alignment position
	/// and contain the volume's forward and up directions. The Y plane fixes the height. The
	/// cylinder pushes the point horizontally out to cylinderRadius and keeps its height; a point
	/// on the axis stays on the axis.
	/// </summary>
	public static Vector3 GetAdjustedPosition(Vector3 targetPos, CameraVolume camVol)
	{
		Vector3 alignPos = camVol.GetAlignmentPosition();
		switch (camVol.cameraConstraintType)
		{
		case CameraVolume.CameraConstraintType.X_Plane:
		case CameraVolume.CameraConstraintType.Z_Plane:
			Vector3 normal = Vector3.Cross(camVol.transform.forward, Vector3.up);
			targetPos = MathUtils.ProjectPointOnPlane(normal, alignPos, targetPos);
			break;
		case CameraVolume.CameraConstraintType.Y_Plane:
		{
			float diff = alignPos.y - targetPos.y;
			targetPos += diff * Vector3.up;
		}
			break;
		case CameraVolume.CameraConstraintType.Cylinder:
			Vector3 towardsTarget = targetPos - alignPos;
			towardsTarget.y = 0.0f;
			targetPos = towardsTarget.normalized * camVol.cylinderRadius + 
				new Vector3(alignPos.x, targetPos.y, alignPos.z);
			break;
		}
		
		return targetPos;
	}

	/// <summary>
	/// Returns a correction toward the constraint surface, capped at centeringPercentage times the
	/// length of currentMove. For example, a move of length 2 at 0.25 allows at most 0.5.
	/// </summary>
	public Vector3 GetCenteringMove(Vector3 currentMove, float centeringPercentage)
	{
		if (!HasActiveCameraVolume)
		{
			return Vector3.zero;
		}

		float maxMoveDist = centeringPercentage * currentMove.magnitude;
		if (Mathf.Approximately(maxMoveDist, 0))
		{
			return Vector3.zero;
		}

		if (CurrentCameraVolume.cameraConstraintType == CameraVolume.CameraConstraintType.Cylinder)
		{
			// Measured from the position after the move. With radius 10 and newDist 9.2, diff 0.8
			// is clamped to 0.5, and scaling toNewPos by 0.5/9.2 gives 0.5 outward.
			Vector3 newPos = this.transform.position + currentMove;
			Vector3 toNewPos = newPos - CurrentCameraVolume.GetAlignmentPosition();
			toNewPos.y = 0;
			float newDist = toNewPos.magnitude;

			if (Mathf.Approximately(newDist, 0))
			{
				Debug.LogError("Entity Controller is in a cylinder volume, but on the center point!");
				return Vector3.zero;
			}

			float diff = CylinderRadius - newDist;
			if (diff > maxMoveDist)
			{
				diff = maxMoveDist;
			}
			else if (diff < -maxMoveDist)
			{
				diff = -maxMoveDist;
			}

			return diff / newDist * toNewPos;
		}
		else if (CurrentCameraVolume.cameraConstraintType == CameraVolume.CameraConstraintType.Y_Plane)
		{
			Vector3 alignPos = CurrentCameraVolume.GetAlignmentPosition();
			float yDiff = alignPos.y - this.transform.position.y;

			if (yDiff > maxMoveDist)
			{
				yDiff = maxMoveDist;
			}
			else if (yDiff < -maxMoveDist)
			{
				yDiff = -maxMoveDist;
			}

			return yDiff * Vector3.up;
		}
		else
		{
			// The plane cases measure from the current position, not the position after the move.
			Vector3 toAlignPos = CurrentCameraVolume.GetAlignmentPosition() - this.transform.position;
			toAlignPos.y = 0;

			Vector3 worldRight = GetWorldMove(Vector3.right, 1);
			// Crossing the world direction of screen-right with up gives the horizontal plane
			// normal, and the dot product is the signed distance to the alignment position along
			// it.
			Vector3 moveDirToAlign = Vector3.Cross(worldRight, Vector3.up);
			float dist = Vector3.Dot(moveDirToAlign, toAlignPos);

			if (dist > maxMoveDist)
			{
				dist = maxMoveDist;
			}
			else if (dist < -maxMoveDist)
			{
				dist = -maxMoveDist;
			}

			return dist * moveDirToAlign;
		}
	}
	
	public void UpdateCameraVolume()
	{
		// An object exactly at the origin keeps its existing volume state untouched.
		if (transform.position == Vector3.zero)
		{
			return;
		}
		
		// Cleared directly, so OnCameraVolumeChanged does not fire for this reset.
		CurrentCameraVolume = null;
		currentCameraVolumes.Clear();
		
		// Work backwards, so we most recently added get added first
		// This allows us to keep track of the CameraVolume order
		Collider myCollider = GetComponent<Collider>();
		for (int i = allCameraVolumes.Count - 1; i >= 0; --i)
		{
			CameraVolume camVol = allCameraVolumes[i];
			Collider camVolCollider = camVol.GetComponent<Collider>();
			if (camVolCollider == null)
			{
				Debug.Log("Encountered camera volume with no collider: " + camVol.name, camVol.gameObject);
				continue;
			}
			
			// Collider bounds are axis-aligned boxes, so a rotated volume is tested with its
			// enclosing box.
			if (isPlayerController && myCollider != null)
			{
				Bounds camVolBounds = camVolCollider.bounds;
				if (camVolBounds.Intersects(transform.GetComponent<Collider>().bounds))
				{
					OnCameraVolumeEnter(camVol);
					continue;
				}
			}
			
			if (camVolCollider.bounds.Contains(transform.position))
			{
				OnCameraVolumeEnter(camVol);
			}
		}
		
		// If nothing overlaps, the object falls back to the first CameraVolume under its parent
		// LevelSegment.
		if (CurrentCameraVolume == null)
		{
			LevelSegment ls = GetComponentInParent<LevelSegment>();
			if (ls != null)
			{
				CameraVolume camVol = ls.GetComponentInChildren<CameraVolume>();
				if (camVol != null)
				{
					OnCameraVolumeEnter(camVol);
				}
			}
		}
	}

	void OnTriggerEnter(Collider other)
	{
		CameraVolume camVol = other.GetComponent<CameraVolume>();
		if (camVol == null)
		{
			return;
		}

		OnCameraVolumeEnter(camVol);
	}
	
	public void OnCameraVolumeEnter(CameraVolume camVol)
	{
		// Ignoring repeats keeps trigger re-entries from re-running the selection.
		if (currentCameraVolumes.Contains(camVol))
		{
			return;
		}
		
		currentCameraVolumes.Add(camVol);
		
		// A volume's place in the level is its owning segment's sibling index, and a volume with
		// no segment counts as 0. A current volume with no segment takes the new volume's index,
		// so the "later in the level" test cannot win for it.
		int newCamVolSiblingIndex = (camVol != null) && (camVol.owningLevelSegment != null) ? 
			camVol.owningLevelSegment.transform.GetSiblingIndex() : 0;
		int currentCamVolSiblingIndex = (CurrentCameraVolume != null) && (CurrentCameraVolume.owningLevelSegment != null) ? 
			CurrentCameraVolume.owningLevelSegment.transform.GetSiblingIndex() : newCamVolSiblingIndex;
		if ((CurrentCameraVolume == null) ||										// overriding null camVol
		    (newCamVolSiblingIndex > currentCamVolSiblingIndex) ||					// CamVol later in the level
		    (camVol.cameraPriority > CurrentCameraVolume.cameraPriority) ||			// higher priority
		    !currentCameraVolumes.Contains(CurrentCameraVolume))					// old volume no longer valid
		{
			TransitionToNewCameraVolume(camVol);
		}
	}
	
	public void OnTriggerExit(Collider other)
	{
		CameraVolume camVol = other.GetComponent<CameraVolume>();
		if (camVol == null)
		{
			return;
		}
		
		// When the current volume is left, the highest-priority remaining volume becomes current,
		// and on ties the earliest in the list wins. If none remain, CurrentCameraVolume still
		// refers to the volume just exited.
		currentCameraVolumes.Remove(camVol);
		
		if (camVol == CurrentCameraVolume)
		{
			// Find the next highest priority camera volume
			CameraVolume newCamVol = null;
			for (int i = 0; i < currentCameraVolumes.Count; ++i)
			{
				CameraVolume tmpCamVol = currentCameraVolumes[i];
				if ((newCamVol == null) ||
				    (tmpCamVol.cameraPriority > newCamVol.cameraPriority))
				{
					newCamVol = tmpCamVol;
				}
			}
			
			if (newCamVol != null)
			{
				TransitionToNewCameraVolume(newCamVol);
			}
		}
	}

	/// <summary>
	/// Clearing first makes the given volume win through the null-override branch, so the event
	/// fires with a null old volume.
	/// </summary>
	public void ForceToNewCameraVolume(CameraVolume newCamVol)
	{
		currentCameraVolumes.Clear();
		CurrentCameraVolume = null;
		OnCameraVolumeEnter(newCamVol);
	}
	#endregion

	#region Utility methods
	public float CylinderRadius
	{
		// Dereferences the current volume, so check HasActiveCameraVolume before use.
		get { return CurrentCameraVolume.cylinderRadius; }
	}

	public bool HasActiveCameraVolume
	{
		get { return CurrentCameraVolume != null; }
	}

	public CameraVolume.CameraConstraintType ConstraintType
	{
		// Defaults to X_Plane when there is no volume.
		get { return (CurrentCameraVolume != null) ? 
				CurrentCameraVolume.cameraConstraintType :
				CameraVolume.CameraConstraintType.X_Plane; }
	}

	public bool IsConstraintInverted
	{
		get { return CurrentCameraVolume != null && 
				CurrentCameraVolume.cameraConstraintInverted; }
	}

	public CameraVolume CurrentCameraVolume
	{
		get
		{
			return currentCameraVolume;
		}
		// Does not raise OnCameraVolumeChanged; only TransitionToNewCameraVolume does.
		set
		{
			if (currentCameraVolume != value)
			{
				currentCameraVolume = value;
			}
		}
	}

	public Vector3 AlignmentPosition
	{
		get
		{
			return CurrentCameraVolume.GetAlignmentPosition();
		}
	}
	#endregion

	#region Protected Methods
	protected virtual void TransitionToNewCameraVolume(CameraVolume newCamVol)
	{
		// Reassigning the same volume is a no-op and raises no event.
		if (newCamVol != CurrentCameraVolume)
		{
			CameraVolume oldCamVol = CurrentCameraVolume;

			CurrentCameraVolume = newCamVol;

			if (OnCameraVolumeChanged != null)
			{
				OnCameraVolumeChanged(oldCamVol, newCamVol);
			}
		}
		
	}

	public static CameraVolume GetCameraVolumeForPoint(Vector3 point)
	{
		CameraVolume bestCamVol = null;

		foreach (CameraVolume camVol in allCameraVolumes)
		{
			// Priority is checked before the bounds test, so an equal-priority volume later in the
			// list never replaces an earlier match. Each listed volume is expected to have a
			// Collider.
			if (bestCamVol == null || camVol.cameraPriority > bestCamVol.cameraPriority)
			{
				if (camVol.GetComponent<Collider>().bounds.Contains(point))
				{
					bestCamVol = camVol;
				}
			}
		}
	
		return bestCamVol;
	}

	public static CameraVolume GetCameraVolumeForScreenPoint(Vector2 screenPos, bool onlyDirectHit, out CameraVolume.RayResult bestResult)
	{
		// Casts the main camera's ray through the screen position and hands it to
		// GetCameraVolumeForRay.
		Ray ray = Camera.main.ScreenPointToRay(screenPos);
		return GetCameraVolumeForRay(ray, onlyDirectHit, out bestResult);
	}
	#endregion

}
