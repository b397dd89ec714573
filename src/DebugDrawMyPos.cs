/*
 * Stores last position, velocity and Y angle fields, and a rotation-drawing flag exposed through
 * DrawRotationY.
 */
using UnityEngine;

public class DebugDrawMyPos : MonoBehaviour
{
    private const float Deg2Norm = 1.0f / 60.0f;

    private Vector3 lastPosition;
    private float lastVelocity;
    private bool drawRotationY;
    private float lastYangle;
    public bool DrawRotationY
    {
        get
        {
            return drawRotationY;
        }

        set { drawRotationY = value; }
    }
}
