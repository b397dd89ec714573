/*
 * Flashes a hit character's EntityController whenever the WeaponBase on this GameObject reports
 * damage. With requireDamage on, hits for zero or less are ignored.
 */
using UnityEngine;

public class FlashTargetOnHit : MonoBehaviour {

    public Color flashColor = Color.white;
    public float flashDuration = 0.04f;
    public float flashFadeTime = 0.02f;

    public bool requireDamage = true;

    void Awake()
    {
        WeaponBase weaponBase = GetComponent<WeaponBase>();
        if (weaponBase != null)
        {
            // The handler is removed before it is added, so a second Awake doesn't flash twice.
            // With no WeaponBase present, this component does nothing.
            weaponBase.OnWeaponDamagedTarget -= OnWeaponDamagedTarget;
            weaponBase.OnWeaponDamagedTarget += OnWeaponDamagedTarget;
        }
    }


    void OnWeaponDamagedTarget(StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount, Component damageSource)
    {
        if (!requireDamage || amount > 0)
        {
            EntityController characterController = characterHit.GetComponent<EntityController>();
            if (characterController != null)
            {
                characterController.Flash(flashColor, flashDuration, flashFadeTime);
            }
        }
    }

}
