using UnityEngine;

/// <summary>
/// Item that applies bufs to the stats of its wearer while it sits in a slot.
/// </summary>
public class Equipable : MonoBehaviour {
    public delegate void OnEquipEvent(Equipable equipable);
    public event OnEquipEvent OnEquipped;
    public event OnEquipEvent OnUnequipped;

    public enum SubTypes {
        MELEE = 2
    }

    protected BufGroupInstance[] bufGroupInstances;

    protected int currentSlot = -1;

    public virtual bool CanEquipToSlot(int targetSlot) {
        return false;
    }

    /**
     * Gets an array of stats that this equipable will buff once it is equipped.
     */
    protected virtual StatBase[] GetPossibleStatTargets(int equipSlot) {
        // Searches this object and its parents, including inactive ones.
        return GetComponentsInParent<StatBase>(true);
    }

    public virtual void Equipped(int targetSlot) {
        // Equipping again runs Unequipped first, so OnUnequipped fires before OnEquipped.
        if (currentSlot != -1) {
            // We want to cancel any buffs applied after an item has been equipped again.
            // Make sure all the BufGroupInstances and buf are cancelled, so we deploy a fresh copy of whatever should be deployed.
            Unequipped();
        }
        currentSlot = targetSlot;

        EventManager.BufLocations equipLoc = EventManager.BufLocations.UNKNOWN;
        // Only slots 0 and 1 have an event buf location; other slots spawn no event bufs.
        if (targetSlot == (int)EquipSlot.JETPACK) {
            equipLoc = EventManager.BufLocations.PLAYER_JET;
        } else if (targetSlot == (int)EquipSlot.JETPACK_SUPER) {
            equipLoc = EventManager.BufLocations.PLAYER_SUPER_JET;
        }

        BufManager bufWrangler = GetComponent<BufManager>();
        if (bufWrangler == null) {
            bufWrangler = gameObject.AddComponent<BufManager>();
        }
        if (equipLoc != EventManager.BufLocations.UNKNOWN) {
            EventManager.SpawnEventBufs(bufWrangler, equipLoc, false);
        }

        if (bufWrangler != null) {
            // We want to do this after we've managed event bufs, because we want them to affect us here.
            // Unequipped destroyed the instances of an earlier equip, so new ones are made.
            if (bufGroupInstances != null) {
                bufWrangler.ForgetBufGroupInstances();
            }
            bufGroupInstances = bufWrangler.CreateBufGroupInstances(GetPossibleStatTargets(targetSlot));
        }

        if (OnEquipped != null) {
            OnEquipped(this);
        }
    }

    /// <summary>
    /// Destroy removes the components at the end of the frame, after CancelAllBuf has already run.
    /// </summary>
    public virtual void Unequipped() {
        currentSlot = -1;
        if (bufGroupInstances != null) {
            foreach (BufGroupInstance bInstance in bufGroupInstances) {
                if (bInstance != null) {
                    bInstance.CancelAllBuf();
                    Destroy(bInstance);
                }
            }
        }

        if (OnUnequipped != null) {
            OnUnequipped(this);
        }
    }
}
