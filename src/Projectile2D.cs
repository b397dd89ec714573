/*
 * A projectile that moves in a 2D screen plane held in velocity, mapped to world space through a
 * CameraVolumeController. Init makes sure there is a kinematic, gravity-free Rigidbody and a small
 * SphereCollider. Fire sets velocity from the weapon's aim and speed and moves the projectile into
 * the owner's camera volume. DoMovement applies gravity, clamps speed and moves through the
 * controller each frame.
 */
using UnityEngine;

public class Projectile2D : ProjectileBase
{
    protected Vector2 velocity;

    protected CameraVolumeController camVolController;

    public override void Init()
    {
        if (!initialized)
        {
            camVolController = GetComponent<CameraVolumeController>();

            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb == null)
            {
                rb = gameObject.AddComponent<Rigidbody>();
            }
            if (rb != null)
            {
                rb.isKinematic = true;
                rb.useGravity = false;
            }

            SphereCollider collider = GetComponent<SphereCollider>();
            if (collider == null)
            {
                collider = gameObject.AddComponent<SphereCollider>();
            }
            if (collider != null)
            {
                collider.radius = 0.05f;
            }
        }

        base.Init();
    }

    public override Vector3 Get3dVelocity()
    {
        // A time step of 1 gives per-second world velocity. HomingProjectileHelper reads this and
        // writes back through Set3dVelocity.
        return camVolController.GetWorldMove(velocity, 1.0f);

    }

    public override void Set3dVelocity(Vector3 newVelocity)
    {
        velocity = camVolController.GetScreenMoveDir(newVelocity);
    }

    public override void Fire(WeaponProjectile weapon, float damageMod = 1)
    {
        Init();

        // Velocity is set before base.Fire runs.
        velocity = weapon.AimVector2D * weapon.ProjectileSpeed;
        base.Fire(weapon, damageMod);

        // When the owner has a camera volume, the projectile joins it. Otherwise it falls back to
        // finding its own volume below.
        if (weapon != null && weapon.EntityOwner != null && weapon.EntityOwner.CameraVolumeController != null)
        {
            camVolController.ForceToNewCameraVolume(weapon.EntityOwner.CameraVolumeController.CurrentCameraVolume);
        }

        if (camVolController.CurrentCameraVolume == null)
        {
            camVolController.UpdateCameraVolume();
        }
    }

    protected override void DoMovement()
    {
        if (gravityScale > 0.0f)
        {
            // Gravity acts along screen y at 9.8 × gravityScale per second squared, so a scale of
            // 2 adds −19.6 each second.
            velocity += (Vector2.up * gravityScale * -9.8f) * Time.deltaTime;
        }

        currentSpeed = velocity.magnitude;
        if (currentSpeed > maxSpeed)
        {
            // For example, a velocity of (30, 40) with maxSpeed 25 is scaled to (15, 20).
            velocity = Vector3.ClampMagnitude(velocity, maxSpeed);
            currentSpeed = maxSpeed;
        }

        Vector3 moveAmount = camVolController.GetWorldMove(velocity, Time.deltaTime);

        // The camera volume's centering move is added before the position update, so the world
        // move is adjusted by the controller.
        moveAmount += camVolController.GetCenteringMove(moveAmount, 1.0f);

        transform.position += moveAmount;

    }
}
