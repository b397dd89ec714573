/*
 * A weapon volume that decides per player whether to land its hit, based on the player's jetpack
 * state. DoWeaponHit classifies the player as idle, normal dash or super dash by which jetpack is
 * firing, then checks the matching flag. A super dash can also interrupt the owning NPC and stop
 * this weapon. Targets without a PlayerController are never hit.
 */
using UnityEngine;

public class NPCShieldVolume : WeaponVolumeJALTARIA 
{
    private enum PlayerControllerState
    {
        IDLE = 0,
        NORMAL_DASH = 1,
        SUPER_DASH = 2,
    }

    [Tooltip("Indicates if the shield weapon should perform it's hit if it hits a player while idle.")]
    public bool hitsDuringIdle = true;

    [Tooltip("Indicates if the shield weapon should perform it's hit if it hits a player while performing a normal dash.")]
    public bool hitsDuringNormalDash = true;

    [Tooltip("Indicates if the shield weapon should perform it's hit if it hits a player while performing a super dash.")]
    public bool hitsDuringSuperDash = false;

    [Tooltip("Indicates if the shield weapon should interrupt the parent NPCController if it tries to hit a player that is performing a super dash.")]
    public bool interruptsDuringSuperDash = true;


    private NPCShieldVolume.PlayerControllerState GetPlayerState(PlayerController player)
    {
        // The basic jetpack is checked first, so a player with both jetpacks firing counts as
        // doing a normal dash.
        if (player.JetPackBasic.CurrentState == WeaponBase.WeaponState.FIRING)
        {
            return PlayerControllerState.NORMAL_DASH;
        }
        else if (player.JetPackSuper.CurrentState == WeaponBase.WeaponState.FIRING)
        {
            return PlayerControllerState.SUPER_DASH;
        }
        else
        {
            return PlayerControllerState.IDLE;
        }
    }
    public override bool DoWeaponHit(StatCharacter weaponTarget, float damageMod, Component damageSource)
    {
        PlayerController player = weaponTarget.GetComponent<PlayerController>();
        if (player != null)
        {
            bool playerStateCanBeHit = false;
            bool currentlyInterrupting = false;

            PlayerControllerState playerState = GetPlayerState(player);
            switch (playerState)
            {
                case PlayerControllerState.IDLE:
                {
                    playerStateCanBeHit = hitsDuringIdle;
                } break;
                case PlayerControllerState.NORMAL_DASH:
                {
                    playerStateCanBeHit = hitsDuringNormalDash;
                } break;
                case PlayerControllerState.SUPER_DASH:
                {
                    playerStateCanBeHit = hitsDuringSuperDash;
                    currentlyInterrupting = interruptsDuringSuperDash;
                } break;
            }

            if (currentlyInterrupting)
            {
                // The interrupt does not depend on whether the hit lands. With the default flags,
                // a super dash interrupts the NPC and takes no hit.
                npcController.Interrupt(string.Empty);
                StopWeapon();
            }

            if (playerStateCanBeHit)
            {
                return base.DoWeaponHit(weaponTarget, damageMod, damageSource);
            }
        }
        // Also reached for non-player targets and for states whose flag is off. In both cases no
        // hit is applied.
        return false;
    }


}
