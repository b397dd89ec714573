/*
 * Extends a volume weapon so its firing phases drive the owning NPC's posture and switch a set of
 * colliders on and off. Init subscribes the phase handlers, and each call to it disables the
 * colliders; they are enabled at charge-up and disabled again when exit firing ends or the weapon
 * is interrupted. StopWeapon can interrupt the weapon instead of stopping it normally, then resets
 * the volume's target list for the owner.
 */
using UnityEngine;

public class WeaponVolumeJALTARIA : WeaponVolume
{
    /// <summary>
    /// When true, stopping interrupts the weapon rather than running the base stop behaviour.
    /// </summary>
    public bool interruptOnStop = false;
    public Collider[] weaponColliders;

    public override void StopWeapon()
    {
        if (interruptOnStop)
        {
            Interrupt(true);
            if (volume != null)
            {
                // The target list is rebuilt for the owner after the interrupt, provided a volume
                // exists.
                volume.InitTargetList(owner);
            }
        }
        else
        {
            base.StopWeapon();	
        }
    }

    public override void Init()
    {
        // Handlers are added only on the first Init, so a repeated Init does not subscribe them
        // twice; base.Init runs in both branches.
        if (!initialized)
        {
            base.Init();
            OnWeaponStartChargeUp += OnStartChargeUp;
            OnWeaponFiring += OnFiring;
            OnWeaponStartExitFiring += OnStartExitFiring;
            OnWeaponEndExitFiring += OnEndExitFiring;
            OnWeaponInterrupted += OnInterrupted;    
        }
        else
        {
            base.Init();
        }

        // Every Init leaves the colliders disabled; they are active only from charge-up until exit
        // firing ends or an interrupt.
        if (weaponColliders != null)
        {
            for (int i = 0; i < weaponColliders.Length; i++)
            {
                if (weaponColliders[i] != null)
                {
                    weaponColliders[i].enabled = false;    
                }				
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Detaches the handlers added in Init so the weapon's events stop calling into this
        // destroyed component.
        OnWeaponStartChargeUp -= OnStartChargeUp;
        OnWeaponFiring -= OnFiring;
        OnWeaponStartExitFiring -= OnStartExitFiring;
        OnWeaponEndExitFiring -= OnEndExitFiring;
    }

    protected void OnStartChargeUp(WeaponBase weapon, float time)
    {
        // Posture changes need both the canUpdatePosture flag and an NPC controller; without them
        // only the colliders are switched.
        if (canUpdatePosture && npcController != null)
        {
            npcController.TransitionToPosture(CharacterPosture.FIRE_BUILD_UP);
        }

        if (weaponColliders != null)
        {
            for (int i = 0; i < weaponColliders.Length; i++)
            {
                if (weaponColliders[i] != null)
                {
                    weaponColliders[i].enabled = true;    
                }				
            }
        }
    }

    protected void OnFiring(WeaponBase weapon)
    {
        if (canUpdatePosture && npcController != null)
        {
            npcController.TransitionToPosture(CharacterPosture.FIRING);
        }
    }

    protected void OnStartExitFiring(WeaponBase weapon, float time)
    {
        if (canUpdatePosture && npcController != null)
        {
            npcController.TransitionToPosture(CharacterPosture.FIRE_EXIT);
        }
    }

    protected void OnEndExitFiring(WeaponBase weapon)
    {
        if (canUpdatePosture && npcController != null)
        {
            // After exit firing the controller updates its posture itself instead of being sent to
            // a fixed posture.
            npcController.UpdatePosture();
        }

        if (weaponColliders != null)
        {
            for (int i = 0; i < weaponColliders.Length; i++)
            {
                if (weaponColliders[i] != null)
                {
                    weaponColliders[i].enabled = false;    
                }				
            }
        }
    }

    protected void OnInterrupted(WeaponBase weapon)
    {
        if (canUpdatePosture && npcController != null)
        {
            npcController.TransitionToPosture(CharacterPosture.INTERRUPTED);
        }

        // An interrupt disables the colliders just as the end of exit firing does, so an
        // interrupted attack leaves none enabled.
        if (weaponColliders != null)
        {
            for (int i = 0; i < weaponColliders.Length; i++)
            {
                if (weaponColliders[i] != null)
                {
                    weaponColliders[i].enabled = false;    
                }				
            }
        }
    }
}
