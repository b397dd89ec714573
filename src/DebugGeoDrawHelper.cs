/*
 * Queues timed debug shapes (spheres, rays and cubes) through static calls on one scene instance
 * and draws them as gizmos until their time runs out. The static Draw methods add a request to the
 * instance's list only after Awake has set the instance, so calls made before that are dropped.
 * Each frame, Update counts every request's timer down by the frame time and removes the ones that
 * have expired. OnDrawGizmos draws whatever is left, and each request saves and restores
 * Gizmos.color around its own draw.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugGeoDrawHelper : MonoBehaviour
{
    public static DebugGeoDrawHelper Instance { get { return instance; } }
    /// <summary>
    /// Set in Awake, so the last instance to wake replaces any earlier one as the target of the
    /// static calls.
    /// </summary>
    private static DebugGeoDrawHelper instance;

    protected List<GeoRequest> geoRequests = new List<GeoRequest>();

    #region Geo requests
    protected abstract class GeoRequest
    {
        public Vector3 position;
        public Color color;
        /// <summary>
        /// Seconds left to live, counted down in Update; the request is removed once this reaches
        /// zero or below.
        /// </summary>
        public float timer;

        /// <summary>
        /// Holds the shared Gizmos.color between PushColor and PopColor, so each draw leaves the
        /// gizmo color as it found it.
        /// </summary>
        protected Color oldGizmosColor = Color.white;

        public GeoRequest(Vector3 _position, Color _color, float _duration)
        {
            position = _position;
            timer = _duration;
            color = _color;
        }

        protected void PushColor()
        {
            oldGizmosColor = Gizmos.color;
            Gizmos.color = color;
        }

        protected void PopColor()
        {
            Gizmos.color = oldGizmosColor;
        }

        public virtual void Update()
        {
            // Time.deltaTime is the length of the last frame, so a duration of 2 keeps the request
            // for about two seconds of play time.
            timer -= Time.deltaTime;
        }

        public abstract void Draw();
    }

    protected class CircleGeoRequest : GeoRequest
    {
        public float radius;

        public CircleGeoRequest(Vector3 _position, float _radius, Color _color, float _duration) : base(_position, _color, _duration)
        {
            radius = _radius;
        }

        public override void Draw()
        {           
            PushColor();
            // DrawSphere draws a filled sphere, so a circle request shows as a solid sphere of the
            // given radius.
            Gizmos.DrawSphere(position, radius);
            PopColor();
        }
    }

    protected class RayGeoRequest : GeoRequest
    {
        public Vector3 direction;

        public RayGeoRequest(Vector3 _position, Vector3 _direction, Color _color, float _duration) : base(_position, _color, _duration)
        {
            direction = _direction;
        }

        public override void Draw()
        {
            PushColor();
            // The ray is drawn with the direction's own length, not a normalized one.
            Gizmos.DrawRay(position, direction);
            PopColor();
        }
    }

    protected class CubeGeoRequest : GeoRequest
    {
        public Vector3 size;

        public CubeGeoRequest(Vector3 _position, Vector3 _size, Color _color, float _duration) : base(_position, _color, _duration)
        {
            size = _size;
        }

        public override void Draw()
        {            
            PushColor();
            Gizmos.DrawCube(position, size);
            PopColor();
        }
    }
    #endregion
    
    #region Monobehaviour
    public void Awake()
    {
        instance = this;        
    }
    #endregion

    /// <summary>
    /// With no awake instance the request is discarded without any message.
    /// </summary>
    public static void DrawCircle(Vector3 position, float radius, Color color, float duration)
    {
        if (instance != null)
        {        
            instance.geoRequests.Add(new CircleGeoRequest(position, radius, color, duration));
        }
    }

    public static void DrawRay(Vector3 position, Vector3 direction, Color color, float duration)
    {
        if (instance != null)
        {
            instance.geoRequests.Add(new RayGeoRequest(position, direction, color, duration));
        }
    }

    public static void DrawCube(Vector3 position, Vector3 size, Color color, float duration)
    {
        if (instance != null)
        {
            instance.geoRequests.Add(new CubeGeoRequest(position, size, color, duration));
        }
    }

    public void Update()
    {
        // Walks backwards so that RemoveAt(i) only shifts entries already visited; removing index
        // 3 of 5 moves the old index 4 down to 3, which has already been handled.
        for (int i = geoRequests.Count - 1; i >= 0; i--)
        {
            geoRequests[i].Update();
            
            // A request created with a duration of zero or less is removed on the next Update.
            if (geoRequests[i].timer <= 0)
            {
                geoRequests.RemoveAt(i);
            }
        }
    }

    private void OnDrawGizmos()
    {
        for (int i = geoRequests.Count - 1; i >= 0; i--)
        {
            geoRequests[i].Draw();
        }
    }
}
