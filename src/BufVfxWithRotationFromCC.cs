/*
 * Spawns a visual effect the first time a buf is applied and turns it to match the owning entity's
 * facing and 2D pitch. Apply keeps the spawned transform and the parent EntityController, and
 * UpdateRotation does nothing until both are set. With dynamicUpdate on, Update reapplies the
 * rotation every frame.
 */
using UnityEngine;

public class BufVfxWithRotationFromCC : BufVFX
{
    public bool dynamicUpdate;
    protected Transform vfx;
    protected EntityController entityController;

    public override void Apply(BufBase.BufBaseState baseState, bool everApplied)
    {
        BufVFXState bufVfxState = baseState as BufVFXState;
        if (bufVfxState != null && !everApplied)
        {
            Remove(baseState, 1f, true);

            vfx = CreateVfx(bufVfxState);

            if (vfx == null)
            {
                return;
            }

            // The controller is looked up from the buf's stat GameObject upward, so the effect
            // follows the entity that holds the stat and not the effect's own parents.
            entityController = bufVfxState.statGO.GetComponentInParent<EntityController>();
            UpdateRotation();
        }
    }

    protected void Update()
    {
        if (dynamicUpdate)
        {
            if (vfx != null)
            {
                UpdateRotation();
            }
        }
    }

    protected void UpdateRotation()
    {
        if (entityController != null && vfx != null && entityController.animController != null)
        {
            float pitchAngle = entityController.Get2dRotationFromDirection();
            Quaternion baseRot = entityController.GetForwardFacing();
            Quaternion animRot = baseRot * Quaternion.AngleAxis(pitchAngle, Vector3.right);

            Vector3 animDir = animRot * Vector3.forward;
            float dot = Vector3.Dot(animDir, entityController.animController.transform.forward);

            // A negative dot means the pitched direction points away from the animated model's
            // forward. The pitch is then mirrored, so 30 degrees becomes 150, and the effect turns
            // to the side the model faces.
            if ( dot < 0f )
            {
                animRot = baseRot * Quaternion.AngleAxis(180f - pitchAngle, Vector3.right);
            }

            vfx.rotation = animRot;
        }
    }
}
