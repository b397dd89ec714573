using UnityEngine;

/// <summary>
/// Beam that stops at the first blocking collider and damages every character along the way up to
/// that point.
/// </summary>
public class BeamAdvanced : BeamBase {
    public LayerMask blockingCollisionLayerMask = ~0;
    public float blockingSphereCastRadius = 0.05f;
    /// <summary>
    /// The blocking cast starts this far behind the fire point, so colliders already touching the
    /// fire point are still found.
    /// </summary>
    public float blockingSphereCastBackupDistance;

    public bool breakSmashables;

    // If this is set, use a capsule cast between these two points with the given width to detect hits.
    public float capsuleCastWidth;

    /// <summary>
    /// Angle in degrees about the up axis, used only in cylinder camera volumes.
    /// </summary>
    public float cylinderRoomRotationOffset = 22.5f;

    protected override void UpdateBeam(bool doDamage = true) {
        if(weapon == null) {
            return;
        }

        Vector3 directionToCheck = this.beamDir;

        // Handle moving directions past the disc boundary
        if (cylinderRoomRotationOffset > 0.0f) {
            CameraVolume cVol = weapon.EntityOwner.CameraVolumeController.CurrentCameraVolume;
            if (cVol.cameraConstraintType == CameraVolume.CameraConstraintType.Cylinder) {
                // The sign follows facing. With 22.5, a beam facing right is turned -22.5 degrees.
                float rotationDirection = (weapon.EntityOwner.IsFacingRight) ? -cylinderRoomRotationOffset : cylinderRoomRotationOffset;
                directionToCheck = Quaternion.AngleAxis(rotationDirection, Vector3.up) * directionToCheck;
            }                
        }

        
        Vector3 blockingCheckOrigin = (transform.position - (directionToCheck * blockingSphereCastBackupDistance));
        Vector3 blockingCheckEnd = transform.position + (directionToCheck * maxRange);
        RaycastHit blockingHit;
        if (Physics.SphereCast(blockingCheckOrigin, blockingSphereCastRadius, directionToCheck, out blockingHit, maxRange + blockingSphereCastBackupDistance, blockingCollisionLayerMask)) {
            // Example: with a backup distance of 0.5 and a hit at 0.2, 0 is used, so the end
            // lies at the fire point plus the radius.
            float blockedDistance = Mathf.Max(blockingHit.distance - blockingSphereCastBackupDistance, 0.0f);
            blockingCheckEnd = transform.position + (directionToCheck * (blockedDistance + blockingSphereCastRadius));
            // Smashables break only on damaging updates, never on the per-frame refresh.
            if (doDamage && breakSmashables) {
                Smashable smashable = blockingHit.collider.GetComponentInParent<Smashable>();
                if (smashable != null) {
                    smashable.Activate(weapon.EntityOwner.CharacterController);
                }
            }
        }

        // Layer mask isn't working for some reason with this method (7/22/2015).
        float effectiveLengthFromSelf = Vector3.Distance(transform.position, blockingCheckEnd) - sphereCastRadius;
        // The owner's own layers are removed so the beam does not hit its wielder.
        int combinedLayers = ((int)collisionLayerMask) & (~weapon.EntityOwner.LayerMask);
        RaycastHit[] beamBlueprint;
        if (capsuleCastWidth > 0) {
            // The capsule ends lie side by side along the owner's right axis. A width of 1 puts
            // them 0.5 to each side.
            Vector3 p1 = transform.position + capsuleCastWidth * 0.5f * weapon.EntityOwner.transform.right;
            Vector3 p2 = transform.position - capsuleCastWidth * 0.5f * weapon.EntityOwner.transform.right;
            Debug.DrawLine(p1, p1 + (directionToCheck * effectiveLengthFromSelf), Color.red, 10);
            Debug.DrawLine(p2, p2 + (directionToCheck * effectiveLengthFromSelf), Color.red, 10);
            beamBlueprint = Physics.CapsuleCastAll(p1, p2, sphereCastRadius, directionToCheck, effectiveLengthFromSelf, combinedLayers);
        } else {
            beamBlueprint = Physics.SphereCastAll(transform.position, sphereCastRadius, directionToCheck, effectiveLengthFromSelf, combinedLayers);
        }
        if (beamBlueprint != null && beamBlueprint.Length > 0) {
            for (int i = 0; i < beamBlueprint.Length; ++i) {
                StatCharacter character = beamBlueprint[i].collider.GetComponentInParent<StatCharacter>();
                if (doDamage && character != null) {
                    
                    // Hits whose bounds centre lies behind the fire point are skipped. Each collider
                    // the cast finds is a hit; DidWeaponHit's maxHitsPerFire caps those on one character.
                    float angleToHit = Vector3.Angle(directionToCheck, (beamBlueprint[i].collider.bounds.center - transform.position).normalized);
                    if (angleToHit < 90) { 
                        weapon.NotifyShot(0);
                        weapon.DoWeaponHit(character, damageMod, null);
                    }
                }
            }
        }

        // The beam is drawn to the blocking point, not to any character it hit.
        UpdateFx(transform.position, blockingCheckEnd);
    }
}
