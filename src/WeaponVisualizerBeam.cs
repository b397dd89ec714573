/*
 * Draws a weapon's firing beam as a LineRenderer running from this object's position along its
 * forward direction, ending at the weapon's range or at the first hit found by a sphere cast. The
 * base class's show, update and hide hooks create the beam on first show, recompute its end points
 * and texture tiling on each update, and deactivate it on hide.
 */
using UnityEngine;

public class WeaponVisualizerBeam : WeaponVisualizerBase
{
    public LineRenderer beamPrefab;
    protected LineRenderer beam;
    /// <summary>
    /// ~0 sets every bit, so by default every layer can stop the beam; the owner's own layers are
    /// removed at cast time.
    /// </summary>
    public LayerMask collisionLayerMask = ~0;
    public float sphereCastRadius = 0.25f;

    public float beamTilingDistance = 1.0f;
    public float beamTilingSpeed = 2.0f;

    protected override void ShowFiringVizualization()
    {
        if (beamPrefab != null)
        {
            if (beam == null)
            {
                // Created only once and then reused; world-space positions are needed because the
                // end points are computed in world coordinates.
                beam = (LineRenderer)Instantiate(beamPrefab);
                beam.transform.parent = transform;
                beam.useWorldSpace = true;
            }
            beam.gameObject.SetActive(true);
            UpdateBeam();
        }
    }

    protected override void UpdateFiringVisualization(float normalizedTime)
    {
        UpdateBeam();
    }

    protected override void HideFiringVisualization()
    {
        if (beam != null)
        {
            beam.gameObject.SetActive(false);
        }
    }

    protected virtual void UpdateBeam()
    {
        if(weapon == null)
        {
            return;
        }

        Vector3 forward = this.transform.rotation * Vector3.forward;
        Vector3 origin = this.transform.position;
        Vector3 hitPos = origin + (forward * weapon.range.FloatValue);

        RaycastHit hitInfo;
        // Clears the owner entity's layer bits so the beam cannot stop on whoever is firing it.
        int layerMask = collisionLayerMask & ~weapon.EntityOwner.LayerMask;
        if(Physics.SphereCast(origin, sphereCastRadius, forward, out hitInfo, weapon.range.FloatValue, layerMask))
        {
            // hitInfo.distance is how far the sphere's centre travelled, so adding the radius ends
            // the beam at the sphere's front: distance 4 and radius 0.25 give 4.25 units.
            hitPos = origin + (forward * (hitInfo.distance + sphereCastRadius));
        }

        beam.SetPosition(0, origin);
        beam.SetPosition(1, hitPos);

        float beamDist = Vector3.Distance(origin, hitPos);

        foreach(Material mat in beam.materials)
        {
            Vector2 textureScale =  mat.GetTextureScale("_node_5");
            // The x scale follows beam length, so a 5-unit beam with tiling distance 1 repeats the
            // texture five times; y is kept as it was.
            Vector2 newScale = new Vector2(beamDist / beamTilingDistance, textureScale.y);
            mat.SetTextureScale("_node_5", newScale);

            // Max guards against dividing by zero when the hit point sits at the origin; speed 2
            // over a 4-unit beam sets 0.5.
            mat.SetFloat("_TilingSpeed", beamTilingSpeed / Mathf.Max(beamDist, 0.01f));
        }
    }
}
