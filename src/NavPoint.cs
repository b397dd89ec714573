/*
 * Marks a spot or box area that movers can ask for a target position. With an active BoxCollider
 * area it picks a random point inside it, optionally limited by extra bounds, and adjusts that
 * point for a camera volume. Otherwise it returns the transform's position. Start must run first:
 * it finds the collider and picks a camera volume, so until then both methods return
 * transform.position. The last result is stored in targetPosition and exposed through
 * TargetPosition.
 */
using UnityEngine;

/// <summary>
/// Start also runs in the editor, so area and cameraVolume get set up there too.
/// </summary>
[ExecuteInEditMode]
public class NavPoint : MonoBehaviour
{
	// Inspector
    public bool isNavArea;

    // Member Vars
    protected BoxCollider area;
	/// <summary>
	/// Chosen in Start from the parent LevelSegment's camera volumes; it stays null when there is
	/// no collider, no segment or no volumes.
	/// </summary>
	protected CameraVolume cameraVolume;

    /// <summary>
    /// Holds the last picked point and is replaced on each Acquire call.
    /// </summary>
    protected Vector3 targetPosition = Vector3.zero;

    public Vector3 TargetPosition
    {
        get { return targetPosition; }
    }

    public Quaternion TargetRotation
    {
        get { return transform.rotation; }
    }

    /// <summary>
    /// Samples uniformly in the collider's local box, then converts to world space. Example: a
    /// center of (0,0,0) and a size of (4,2,0) give x in [-2,2], y in [-1,1] and z of 0, before
    /// TransformPoint applies the transform's position, rotation and scale.
    /// </summary>
    public Vector3 AcquireNewTargetPosition()
    {
		if(isNavArea && area != null)
		{
            targetPosition = new Vector3(Random.Range(area.center.x - area.size.x * 0.5f, area.center.x + area.size.x * 0.5f),
                                         Random.Range(area.center.y - area.size.y * 0.5f, area.center.y + area.size.y * 0.5f),
                                         Random.Range(area.center.z - area.size.z * 0.5f, area.center.z + area.size.z * 0.5f));
			targetPosition = transform.TransformPoint(targetPosition);
			if (cameraVolume != null)
			{
				// The camera volume adjustment runs after the world conversion, so it receives a
				// world position.
				targetPosition = CameraVolumeController.GetAdjustedPosition(targetPosition, cameraVolume);
			}
		}
		else
		{
			targetPosition = transform.position;
		}

        return targetPosition;
    }

    /// <summary>
    /// Samples from the overlap of the area's world-space bounds and inclusionBounds. Because
    /// area.bounds is an axis-aligned box, a rotated collider is treated as its enclosing box here,
    /// unlike in AcquireNewTargetPosition.
    /// </summary>
    public Vector3 AcquireNewTargetPositionWithinBounds(Bounds inclusionBounds)
    {
        // With no overlap this falls back to sampling the whole area, with a warning.
        if (area != null && !area.bounds.Intersects(inclusionBounds))
        {
            Debug.LogWarning("Inclusion bounds not overlapping with nav bounds.");
            return AcquireNewTargetPosition();
        }

        if (isNavArea && area != null)
        {
            // Each axis range is max of the minimums to min of the maximums. Example: area x from
            // 0 to 10 and inclusion x from 6 to 20 give a range from 6 to 10.
            float areaMinX = Mathf.Max(area.bounds.center.x - area.bounds.size.x * 0.5f, inclusionBounds.center.x - inclusionBounds.size.x * 0.5f);
            float areaMaxX = Mathf.Min(area.bounds.center.x + area.bounds.size.x * 0.5f, inclusionBounds.center.x + inclusionBounds.size.x * 0.5f);
            float areaMinY = Mathf.Max(area.bounds.center.y - area.bounds.size.y * 0.5f, inclusionBounds.center.y - inclusionBounds.size.y * 0.5f);
            float areaMaxY = Mathf.Min(area.bounds.center.y + area.bounds.size.y * 0.5f, inclusionBounds.center.y + inclusionBounds.size.y * 0.5f);
            float areaMinZ = Mathf.Max(area.bounds.center.z - area.bounds.size.z * 0.5f, inclusionBounds.center.z - inclusionBounds.size.z * 0.5f);
            float areaMaxZ = Mathf.Min(area.bounds.center.z + area.bounds.size.z * 0.5f, inclusionBounds.center.z + inclusionBounds.size.z * 0.5f);

            // An empty range on any axis falls back to the whole area, with a warning.
            if (areaMinX > areaMaxX || areaMinY > areaMaxY || areaMinZ > areaMaxZ)
            {
                Debug.LogWarning("Inclusion bounds not overlapping with nav bounds?  Or maybe something else bad happened.");
                return AcquireNewTargetPosition();
            }

            // These bounds are already in world space, so no TransformPoint is applied.
            targetPosition = new Vector3(Random.Range(areaMinX, areaMaxX),
                                         Random.Range(areaMinY, areaMaxY),
                                         Random.Range(areaMinZ, areaMaxZ));

            if (cameraVolume != null)
            {
                targetPosition = CameraVolumeController.GetAdjustedPosition(targetPosition, cameraVolume);
            }
        }
        else
        {
            targetPosition = transform.position;
        }

        return targetPosition;
    }

	/// <summary>
	/// Sets up area and cameraVolume, which both Acquire methods depend on. Among the volumes that
	/// overlap the area's bounds or contain area.center, it picks the one with the highest
	/// cameraPriority.
	/// </summary>
	private void Start()
	{
        targetPosition = transform.position;
        area = GetComponent<BoxCollider>();
		if(area != null)
		{
			LevelSegment levelSegment = GetComponentInParent<LevelSegment>();
			if(levelSegment != null && levelSegment.cameraVolumes.Count > 0)
			{

				// The comparison below is strict, so on equal priorities the earlier volume wins,
				// and only a priority above -100 can be picked.
				float currentPriority = -100.0f;
				bool foundIntersection = false;

				for(int i = 0; i < levelSegment.cameraVolumes.Count; i++)
				{

					Bounds volumeBounds = levelSegment.cameraVolumes[i].GetComponent<Collider>().bounds;
					if(!volumeBounds.Intersects(area.bounds) && !levelSegment.cameraVolumes[i].GetComponent<Collider>().bounds.Contains(area.center))
					{
						continue;
					}

					foundIntersection = true;

					if(levelSegment.cameraVolumes[i].cameraPriority > currentPriority)
					{
						cameraVolume = levelSegment.cameraVolumes[i];
						currentPriority = cameraVolume.cameraPriority;
					}
				}

				// If no volume overlaps the area, the first volume in the segment is used as a
				// fallback.
				if(!foundIntersection)
				{
					cameraVolume = levelSegment.cameraVolumes[0];
				}
			}
		}
	}
}
