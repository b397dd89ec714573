/*
 * Describes one region of the level and how the camera frames the player while inside it:
 * constraint plane or cylinder, zoom band, roll, edge limits and fog settings. Each instance
 * registers itself in CameraVolumeController.allCameraVolumes from Awake until OnDestroy.
 * CameraController reads its fields each frame and calls GetConstraintCorrection to keep the
 * visible area inside the volume's BoxCollider, and GetPointFromRay turns a screen ray into a
 * point on the volume's plane or cylinder. Fog values come from fogList in Start and can be
 * changed at run time, then restored with ResetRuntime.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One set of fog values; a volume holds a list and picks one by the level's fog index.
/// </summary>
[System.Serializable]
public class FogDTO
{

    public Color FogColor;
    public float FogStart = 10f;
    public float FogEnd = 13f;
    public float FogTransitionTime = 2f;
}

public class CameraVolume : MonoBehaviour
{
    /// <summary>
    /// Result of GetPointFromRay: valid means the ray met the plane or cylinder, and pointInVolume
    /// means the point also lies inside the collider's bounds.
    /// </summary>
    public struct RayResult
    {
        public bool valid;
        public bool pointInVolume;
        public Vector3 pos;

        public RayResult(Vector3 defaultPos)
        {
            valid = false;
            pointInVolume = false;
            pos = defaultPos;
        }
    }

    /// <summary>
    /// CameraController indexes its zoomLevels array by this enum's integer value, so reordering or
    /// adding members changes which distance each one gives.
    /// </summary>
    public enum CameraZoomType { SuperClose, ReallyClose, Close, Medium, Far, ReallyFar, SuperFar };
    public enum CameraConstraintType { X_Plane, Z_Plane, Cylinder, Y_Plane };
    public enum CameraRoll { No_Roll, CW_Roll, Flip_Roll, CCW_Roll };


    public CameraZoomType cameraZoomType = CameraZoomType.Medium;
    public float cameraTransitionTime = 1f;
    /// <summary>
    /// Compared between volumes by code outside this class; only the comment's higher-wins rule is
    /// stated here.
    /// </summary>
    public float cameraPriority = 5f;       //higher priorities win over lower

    public CameraConstraintType cameraConstraintType;
    public bool cameraConstraintInverted;
    public CameraRoll cameraRoll;
    /// <summary>
    /// The edge flags are passed to GetConstraintCorrection; an edge whose flag is false may scroll
    /// out of view.
    /// </summary>
    public bool leftEdgeConstraint = true;
    public bool rightEdgeConstraint = true;
    public bool topEdgeConstraint = true;
    public bool bottomEdgeConstraint = true;

    public float LightOffStart = 1f;
    public float LightOffEnd = 3f;
    public Color LightOffColor = Color.black;
    public float LightTransitionTime = 2f;
    public bool useLighting = false;
    public bool isLightOn = false;
    /// <summary>
    /// Last value given to OrientationDegrees, used to work out the size of the next turn.
    /// </summary>
    int orientationDegrees = 0;

    [SerializeField]
    public System.Collections.Generic.List<FogDTO> fogList = new System.Collections.Generic.List<FogDTO>() { new FogDTO() };

    /// <summary>
    /// When set, the camera rotates and zooms about this object; otherwise about the volume's own
    /// position.
    /// </summary>
    public GameObject alignmentObject;      //use if you want the camera to rotate and zoom about an object that is offset from the character
    public float cylinderRadius = 5f;

    /// <summary>
    /// Half-size factors of the view: viewHeight is the viewport height fraction and viewWidth that
    /// fraction scaled by the screen aspect, both set in Start.
    /// </summary>
    protected float viewWidth;
    protected float viewHeight;

    [HideInInspector]
    public LevelSegment owningLevelSegment;

    //inspector fog settings can be overridden by level and subcam
    public float FogStart;
    /// <summary>
    /// Initial* copies keep the values read in Start so ResetRuntime can restore them.
    /// </summary>
    public float InitialFogStart;
    public float FogEnd;
    public float InitialFogEnd;
    public Color FogColor;
    public Color InitialFogColor;
    public float FogTransitionTime;


    public int OrientationDegrees{
        get{ return orientationDegrees; }
        set
        {
            // When the stored value is 0 the new value itself is the turn; otherwise the turn is
            // the difference, passed through MathUtils.NormalizeRotation. Going from 0 to 90 is a
            // turn of 90, and going from 90 to 270 is the normalized 180.
            int orientChange = value;
            if(orientationDegrees != 0)
            {
                orientChange = MathUtils.NormalizeRotation(orientChange - orientationDegrees);
            }

            orientationDegrees = value;

            // Only turns of exactly 90, 180 or 270 change the constraint; any other value is just
            // stored.
            switch(orientChange)
            {
                case 90 :
                    // Swaps X_Plane and Z_Plane; any other type becomes X_Plane. Inversion flips
                    // when the result is Z_Plane, so X_Plane not inverted becomes Z_Plane
                    // inverted.
                    cameraConstraintType = cameraConstraintType == CameraConstraintType.X_Plane ? CameraConstraintType.Z_Plane : CameraConstraintType.X_Plane;
                    cameraConstraintInverted = cameraConstraintType == CameraConstraintType.X_Plane ? cameraConstraintInverted : !cameraConstraintInverted;
                    break;

                case 180 :
                    cameraConstraintInverted = !cameraConstraintInverted;
                    break;

                case 270 :
                    // Inversion flips only when starting from Z_Plane, before the swap, so Z_Plane
                    // not inverted becomes X_Plane inverted while X_Plane becomes Z_Plane with
                    // inversion kept.
                    cameraConstraintInverted = cameraConstraintType != CameraConstraintType.Z_Plane ? cameraConstraintInverted : !cameraConstraintInverted;
                    cameraConstraintType = cameraConstraintType == CameraConstraintType.X_Plane ? CameraConstraintType.Z_Plane : CameraConstraintType.X_Plane;
                    break;
            }
        }
    }


    /// <summary>
    /// Roll angle CameraController adds around the view axis; clockwise is negative.
    /// </summary>
    public float GetCameraRollInDegrees()
    {
        switch(cameraRoll)
        {
            case CameraRoll.Flip_Roll :
                return 180f;

            case CameraRoll.CCW_Roll :
                return 90f;

            case CameraRoll.CW_Roll :
                return -90f;

            case CameraRoll.No_Roll :
            default :
                return 0f;
        }
    }

    void Awake()
    {
        CameraVolumeController.allCameraVolumes.Add(this);
    }

    void Start()
    {
        Rect viewRect = Camera.main.rect;
        viewHeight = viewRect.height;
        // With a full-screen viewport at 1920 by 1080, viewHeight is 1 and viewWidth about 1.78.
        viewWidth = viewRect.width * ((float)Screen.width / (float)Screen.height);

        int useIndex = 0;
        // An index past the end of fogList falls back to entry 0.
        if (Level.Instance != null && Level.Instance.FogIndex < fogList.Count)
        {
            useIndex = Level.Instance.FogIndex;
        }

        InitialFogStart = FogStart = fogList[useIndex].FogStart;
        InitialFogEnd = FogEnd = fogList[useIndex].FogEnd;
        InitialFogColor = FogColor = fogList[useIndex].FogColor;
        FogTransitionTime = fogList[useIndex].FogTransitionTime;
    }

    void OnDestroy()
    {
        CameraVolumeController.allCameraVolumes.Remove(this);
    }

    public Vector3 GetAlignmentPosition()
    {
        if (alignmentObject != null)
        {
            return alignmentObject.transform.position;
        }

        //default
        return transform.position;
    }


    /// <summary>
    /// Uses the volume's own edge flags.
    /// </summary>
    public Vector3 GetConstraintCorrection(Vector3 goalPos)
    {
        return GetConstraintCorrection(goalPos, leftEdgeConstraint, rightEdgeConstraint, topEdgeConstraint, bottomEdgeConstraint);
    }


    /// <summary>
    /// Returns the offset to add to a world-space camera goal so the visible area stays inside the
    /// BoxCollider. For each axis along the view plane: if the visible half-size is at least the
    /// box's half-size the goal is centred on the box; otherwise each enabled edge pushes the goal
    /// in by the amount the view would cross it; and if both edges push, the goal is centred.
    /// Example on Z_Plane: min x 0, goal x 2, visible half-width 3 gives a correction of +1, moving
    /// the goal to x 3.
    /// </summary>
    public Vector3 GetConstraintCorrection(Vector3 goalPos, bool constrainLeft, bool constrainRight, bool constrainTop, bool constrainBottom)
    {
        //based on camera view area,  calculate how far off volume is from goalPosition
        BoxCollider volume = this.GetComponent<BoxCollider>();

        // Half extents are scaled by the object's local scale, rotated into world axes and made
        // positive, then compared against world-space goal coordinates.
        Vector3 halfExtents = volume.size;
        halfExtents.x *= 0.5f * volume.transform.localScale.x;
        halfExtents.y *= 0.5f * volume.transform.localScale.y;
        halfExtents.z *= 0.5f * volume.transform.localScale.z;
        halfExtents = volume.transform.rotation * halfExtents;

        halfExtents.x = Mathf.Abs(halfExtents.x);
        halfExtents.y = Mathf.Abs(halfExtents.y);
        halfExtents.z = Mathf.Abs(halfExtents.z);

        Vector3 worldCenter = volume.transform.rotation * volume.center + volume.transform.position;
        Vector3 worldMax = worldCenter + halfExtents;

        Vector3 worldMin = worldCenter - halfExtents;

        Vector3 outputCorrectionVec = Vector3.zero;

        float correctionRight = 0;
        float correctionLeft = 0;
        float correctionTop = 0;
        float correctionBottom = 0;
        float cameraWidth = 0;
        // Rolled views and Y_Plane volumes get no correction.
        if (cameraRoll != CameraRoll.No_Roll
            || cameraConstraintType == CameraConstraintType.Y_Plane)
        {
            return outputCorrectionVec;
        }
        else
        {
            if (cameraConstraintType == CameraConstraintType.Z_Plane)
            {
                //calculate camera width based on distance from camera to goal pos
                cameraWidth = CalculateCameraWidthAtViewVolumeSurface(Mathf.Abs(worldCenter.z - goalPos.z) - halfExtents.z);

                if (constrainLeft || constrainRight)
                {
                    //doesn't need to correct constraints
                    if (viewWidth * cameraWidth >= halfExtents.x)
                    {
                        outputCorrectionVec.x = worldCenter.x - goalPos.x;
                    }
                    else
                    {
                        // On an inverted volume the view is mirrored, so the right-edge flag
                        // guards the minimum side and the left-edge flag the maximum side.
                        if ((cameraConstraintInverted && constrainRight) ||
                            (!cameraConstraintInverted && constrainLeft))
                        {
                            float dist = goalPos.x - worldMin.x;
                            if (dist < viewWidth * cameraWidth)
                            {
                                correctionLeft = viewWidth * cameraWidth - dist;
                            }
                        }

                        if ((cameraConstraintInverted && constrainLeft) ||
                            (!cameraConstraintInverted && constrainRight))
                        {
                            float dist = worldMax.x - goalPos.x;
                            if (dist < viewWidth * cameraWidth)
                            {
                                correctionRight = dist - viewWidth * cameraWidth;
                            }
                        }
                        if (correctionRight != 0 && correctionLeft != 0)
                        {
                            outputCorrectionVec.x = worldCenter.x - goalPos.x;
                        }
                        else
                        {
                            outputCorrectionVec.x = correctionLeft + correctionRight;
                        }

                    }
                }

            }
            else if (cameraConstraintType == CameraConstraintType.X_Plane)
            {
                cameraWidth = CalculateCameraWidthAtViewVolumeSurface(Mathf.Abs(worldCenter.x - goalPos.x) - halfExtents.x);

                if (constrainLeft || constrainRight)
                {
                    if (viewWidth * cameraWidth >= halfExtents.z)
                    {
                        outputCorrectionVec.z = worldCenter.z - goalPos.z;
                    }
                    else
                    {
                        if ((cameraConstraintInverted && constrainRight) ||
                            (!cameraConstraintInverted && constrainLeft))
                        {
                            float dist = goalPos.z - worldMin.z;
                            if (dist < viewWidth * cameraWidth)
                            {
                                correctionLeft = viewWidth * cameraWidth - dist;
                            }
                        }

                        if ((cameraConstraintInverted && constrainLeft) ||
                            (!cameraConstraintInverted && constrainRight))
                        {
                            float dist = worldMax.z - goalPos.z;
                            if (dist < viewWidth * cameraWidth)
                            {
                                correctionRight = dist - viewWidth * cameraWidth;
                            }
                        }
                        if (correctionRight != 0 && correctionLeft != 0)
                        {
                            outputCorrectionVec.z = worldCenter.z - goalPos.z;
                        }
                        else
                        {
                            outputCorrectionVec.z = correctionLeft + correctionRight;
                        }
                    }
                }
            }
        }

        // Vertical limits reuse the cameraWidth found above. For Cylinder no width branch runs,
        // cameraWidth stays 0, and these checks only keep the goal itself inside the box.
        if (constrainTop || constrainBottom)
        {
            if (viewHeight * cameraWidth >= halfExtents.y)
            {
                outputCorrectionVec.y = worldCenter.y - goalPos.y;
            }
            else
            {

                if (constrainTop)
                {
                    float dist = worldMax.y - goalPos.y;
                    if (dist < viewHeight * cameraWidth)
                    {
                        correctionTop = dist - viewHeight * cameraWidth;
                    }
                }

                if (constrainBottom)
                {
                    float dist = goalPos.y - worldMin.y;
                    if (dist < viewHeight * cameraWidth)
                    {
                        correctionBottom = viewHeight * cameraWidth - dist;
                    }
                }
                if (correctionTop != 0 && correctionBottom != 0)
                {
                    outputCorrectionVec.y = worldCenter.y - goalPos.y;
                }
                else
                {
                    outputCorrectionVec.y = correctionTop + correctionBottom;
                }
            }
        }
        return outputCorrectionVec;
    }


    protected float CalculateCameraWidthAtViewVolumeSurface(float distance)
    {
        // Camera.fieldOfView is vertical and in degrees, so this is half of it in radians. With a
        // 60 degree field of view at distance 10 the result is tan(30°)·10, about 5.77: the
        // half-height seen at that distance, before viewWidth or viewHeight scales it.
        float angle = (Camera.main.fieldOfView * Mathf.PI / 360.0f);
        return distance * Mathf.Tan(angle);
    }


    public void ResetRuntime()
    {
        // Restores the fog values read in Start, undoing run-time changes.
        FogStart = InitialFogStart;
        FogEnd = InitialFogEnd;
        FogColor = InitialFogColor;
    }


    public void ResetLighting()
    {

        if (isLightOn)
        {
            // Lerp with t 1 returns the target, so this applies the fog values at once instead of
            // easing toward them.
            RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, FogStart, 1);
            RenderSettings.fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance, FogEnd, 1);
            RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, FogColor, 1);
        }
        else
        {
            RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, LightOffStart, 1);
            RenderSettings.fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance, LightOffEnd, 1);
            RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, LightOffColor, 1);
        }
    }


    /// <summary>
    /// Projects a screen ray onto this volume's surface. It uses the vertical cylinder of
    /// cylinderRadius about the alignment point for Cylinder volumes, or otherwise the plane
    /// through the alignment point facing the constraint axis. When nothing is hit, pos stays at
    /// ray.origin and valid stays false.
    /// </summary>
    public RayResult GetPointFromRay(Ray ray, Vector3? referencePos = null)
    {
        //ray describes the mouse position, project it out that far distance
        RayResult representingPoint = new RayResult(ray.origin);
        Vector3 alignmentPos = GetAlignmentPosition();

        //CALCULATE CLICK EVENT
        if (cameraConstraintType == CameraConstraintType.Cylinder)
        {
            //get closest point on vertical line
            Vector3 lineStart = alignmentPos - (transform.up * 1000);
            Vector3 lineEnd = alignmentPos + (transform.up * 1000);

            // These starting values are placeholders; the out parameters overwrite them.
            Vector3 closestVerticalLinePt = lineStart;
            Vector3 closestRayPtToVerticalLine = ray.origin;

            // The axis is treated as a 2000-unit segment through the alignment point and the ray
            // as its first 1000 units, so hits farther away are not found.
            if (MathUtils.ClosestPointsOnTwoLineSegment(out closestVerticalLinePt, out closestRayPtToVerticalLine, lineStart, lineEnd, ray.origin, ray.origin + ray.direction * 1000f))
            {
                float dist = Vector3.Distance(closestVerticalLinePt, closestRayPtToVerticalLine);

                if (dist <= cylinderRadius)
                {
                    //intersect as if viewing a cylinder from the side
                    float x = Mathf.Sqrt(cylinderRadius * cylinderRadius - dist * dist);

                    Vector3 reverseDir = -ray.direction;
                    Vector3 flatDir = new Vector3(reverseDir.x, 0, reverseDir.z);
                    // Horizontal direction of travel along the ray; stepping x along it from the
                    // closest point reaches the far crossing, and stepping against it reaches the
                    // near one.
                    Vector3 shortDir = -flatDir.normalized;

                    Vector3 intersectPt = closestRayPtToVerticalLine + shortDir * x;

                    // With a reference position, whichever crossing lies nearer to it is used;
                    // both directions flip so the height step below follows the chosen side.
                    if (referencePos != null)
                    {
                        Vector3 reversedPt = closestRayPtToVerticalLine - shortDir * x;

                        //pick closest point relative to character postion
                        float diff1Sqr = (intersectPt - referencePos.Value).sqrMagnitude;
                        float diff2Sqr = (reversedPt - referencePos.Value).sqrMagnitude;

                        if (diff2Sqr < diff1Sqr)
                        {
                            intersectPt = reversedPt;

                            shortDir = -shortDir;
                            reverseDir = -reverseDir;
                        }
                    }

                    float theta = Vector3.Angle(shortDir, reverseDir);
                    // Vertical rise of the ray over the horizontal distance x, signed by the ray's
                    // vertical direction below.
                    float height = Mathf.Tan(theta * Mathf.Deg2Rad) * x;

                    representingPoint.valid = true;
                    representingPoint.pos = intersectPt + (Vector3.up * height * (reverseDir.y >= 0 ? 1 : -1));

                    if (GetComponent<Collider>().bounds.Contains(representingPoint.pos))
                    {
                        representingPoint.pointInVolume = true;
                    }
                }
            }
        }
        else
        {
            Vector3 normDir = Vector3.up;
            switch (cameraConstraintType)
            {
                case CameraConstraintType.X_Plane :
                    // Plane normals follow the same axis and inversion choice as the camera's view
                    // direction.
                    normDir = new Vector3(cameraConstraintInverted ? -1 : 1, 0, 0);
                    break;

                case CameraConstraintType.Y_Plane :
                    normDir = new Vector3(0, cameraConstraintInverted ? -1 : 1, 0);
                    break;

                case CameraConstraintType.Z_Plane :
                    normDir = new Vector3(0, 0, cameraConstraintInverted ? -1 : 1);
                    break;
            }

            Plane pl = new Plane(normDir, alignmentPos);

            float rayDist = 0f;
            // Plane.Raycast returns false when the ray is parallel to the plane or the plane lies
            // behind its origin.
            if (pl.Raycast(ray, out rayDist))
            {
                representingPoint.valid = true;
                representingPoint.pos = ray.origin + (ray.direction * rayDist);

                // A hit outside the collider is moved to the nearest point on its bounds, while
                // pointInVolume stays false.
                if (GetComponent<Collider>().bounds.Contains(representingPoint.pos))
                {
                    representingPoint.pointInVolume = true;
                }
                else representingPoint.pos = GetComponent<Collider>().ClosestPointOnBounds(representingPoint.pos) ;
            }
        }

        return representingPoint;
    }
}
