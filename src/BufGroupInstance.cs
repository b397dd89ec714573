/*
 * Attaches one BufGroup to a character's stats or to a weapon, and applies that group's buf when
 * the chosen trigger happens. InitializeBufGroupInstance stores the stats, the weapon and the
 * group, then calls HookUpEvents, which subscribes only the handlers that match the group's
 * eventType. Each handler checks the event type again and calls ActivateBufGroup or
 * CancelEventBuf. ActivateBufGroup creates one AppliedBufGroupInstance per target stat and records
 * it in a dictionary keyed by that stat's instance ID. The cancel, detach and remaining-duration
 * methods all work through that dictionary, and OnDestroy unsubscribes through UnHookEvents.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The instance class that gets attached to a character or weapon, to keep track of its BufGroup
public class BufGroupInstance : MonoBehaviour
{
    /// <summary>
    /// Shared by every BufGroupInstance. It is built on the first read of Factory and kept for the
    /// rest of the run.
    /// </summary>
    protected static ComponentFactory<BufGroupInstance> factory;

    protected BufGroup bufGroup;
    protected StatBase stats;
    /// <summary>
    /// The stats wrapped as a one-element array. It is built once at initialization so that equip
    /// and no-damage reactivation can pass it to ActivateBufGroup without allocating a new array.
    /// </summary>
    protected StatBase[] statsAsArray;
    protected WeaponBase weapon;
    /// <summary>
    /// The targets of the most recent ActivateBufGroup call. CancelEventBuf reads it later, so a
    /// cancel only reaches the stats that the last activation aimed at.
    /// </summary>
    protected StatBase[] targetStats;
    /// <summary>
    /// Seconds left before an EQUIPPED_NO_DMG buf is reapplied. Update counts it down only while it
    /// is above zero.
    /// </summary>
    float waitingTime;
    
    /// <summary>
    /// Maps a stat's GetInstanceID() to the buf currently running on that stat. Each stat holds at
    /// most one entry, so a new activation replaces an old one.
    /// </summary>
    Dictionary<int, AppliedBufGroupInstance> activeBufInstances = new Dictionary<int, AppliedBufGroupInstance>();

    public static ComponentFactory<BufGroupInstance> Factory
    {
        get
        {
            // The factory is created lazily and all three component types are registered in the
            // same step, so any caller of Factory sees them already registered.
            if (factory == null)
            {
                factory = new ComponentFactory<BufGroupInstance>();
                factory.RegisterComponentType<BufGroupInstance>(true);
                factory.RegisterComponentType<BufGroupInstanceJaltaria>(true);
                factory.RegisterComponentType<BufGroupTriggeredInstance>(true);
            }
            return factory;
        }
    }

    public BufGroup BufGroup { get { return bufGroup; } }
    public StatBase Stats { get { return stats; } }
    public WeaponBase Weapon { get { return weapon; } }

    /// <summary>
    /// A false value here makes ActivateBufGroup return at once. A null group counts as disabled.
    /// </summary>
    public bool IsSourceBufGroupEnabled { get { return bufGroup != null && bufGroup.IsBufGroupEnabled; } }

    public static StatBase[] GetAsArray(StatBase stats)
    {
        // Builds a fresh single-element array on each call. ActivateBufGroup and CancelEventBuf
        // can therefore treat one character and a list of targets the same way.
        StatBase[] statsArray = { stats };
        return statsArray;
    }

    public virtual void InitializeBufGroupInstance(BufGroup _bufGroup, StatBase _stats, WeaponBase _weapon = null)
    {
        // All three fields are assigned before any other step because HookUpEvents and every
        // handler read them. bufGroup is used below without a null check, so callers must pass a
        // group.
        stats = _stats;
        weapon = _weapon;
        bufGroup = _bufGroup;

        if (weapon != null)
        {
            // A weapon that has not been initialized yet has no owner. Init runs first so that
            // SetOwner receives the owning character and not null.
            if (null == weapon.Owner)
            {
                weapon.Init();
            }

            bufGroup.SetOwner(weapon.Owner);
        }
        else
        {
            // Without a weapon, the owner is the stats themselves when they are a character; for
            // any other kind of stats the cast gives null.
            bufGroup.SetOwner(stats as StatCharacter);
        }

        statsAsArray = GetAsArray(stats);

        // Subscription comes last. For EQUIPPED and EQUIPPED_NO_DMG it also applies the buf right
        // away, which needs statsAsArray to be set already.
        HookUpEvents();
    }

    void Update()
    {
        // Drives the EQUIPPED_NO_DMG delay. Example: waitingTime 3 and frames of 0.5 s; after six
        // frames it reaches 0, and the buf is reapplied to the owner's own stats with this
        // component as the activator.
        if (waitingTime > 0)
        {
            waitingTime -= Time.deltaTime;

            if (waitingTime <= 0)
            {
                // The value is event-based with a zero event duration, as when the group is first
                // equipped.
                ActivateBufGroup(statsAsArray, this, true, 0);
            }
        }
    }

    void OnDestroy()
    {
        // Unsubscribing on destroy keeps the weapon or stat events from calling back into a
        // destroyed component. Zero-duration bufs are also cancelled there.
        UnHookEvents();
    }

    protected virtual void HandleEquipped()
    {
        WarnEquipBufTargetTypes();

        // The owner's stats are the activator here, whereas weapon events pass the weapon.
        ActivateBufGroup(statsAsArray, stats, true);
    }

    protected virtual void HandleWeaponMissfiring(WeaponBase weapon)
    {
        if (bufGroup.eventType == BufGroup.EventType.MISSFIRE)
        {
            // Targets come from the weapon according to requiredTargetType. Passing false marks
            // the activation as not event-based, so the buf runs on its own duration.
            ActivateBufGroup(weapon.GetMyBufTargets(bufGroup.requiredTargetType), weapon, false);
        }
    }

    protected virtual void HandleWeaponInterrupted(WeaponBase weapon)
    {
        if (bufGroup.eventType == BufGroup.EventType.INTERRUPT)
        {
            ActivateBufGroup(weapon.GetMyBufTargets(bufGroup.requiredTargetType), weapon, false);
        }
        else if (bufGroup.eventType == BufGroup.EventType.CHARGING || bufGroup.eventType == BufGroup.EventType.FULLY_CHARGED || bufGroup.eventType == BufGroup.EventType.FIRING)
        {
            // An interruption ends any buf that lasts as long as charging or firing.
            // CancelEventBuf acts only when the group's duration is 0 or less.
            CancelEventBuf();
        }
    }

    protected virtual void HandleWeaponChargeUpInterrupted(WeaponBase weapon)
    {
        if (bufGroup.eventType == BufGroup.EventType.INTERRUPT_CHARGE_UP)
        {
            ActivateBufGroup(weapon.GetMyBufTargets(bufGroup.requiredTargetType), weapon, false);
        }
    }

    protected virtual void HandleWeaponFiringInterrupted(WeaponBase weapon)
    {
        if (bufGroup.eventType == BufGroup.EventType.INTERRUPT_FIRING)
        {
            ActivateBufGroup(weapon.GetMyBufTargets(bufGroup.requiredTargetType), weapon, false);
        }
    }

    protected virtual void HandleWeaponCharging(WeaponBase weapon, float time)
    {
        if (bufGroup.eventType == BufGroup.EventType.CHARGING)
        {
            // The buf is event-based and lasts for the weapon's configured charge time, read at
            // the moment the charge-up starts.
            ActivateBufGroup(weapon.GetMyBufTargets(bufGroup.requiredTargetType), weapon, true, weapon.chargeTime.FloatValue);
        }
    }

    protected virtual void HandleWeaponFullyCharged(WeaponBase weapon)
    {
        if (bufGroup.eventType == BufGroup.EventType.FULLY_CHARGED)
        {
            ActivateBufGroup(weapon.GetMyBufTargets(bufGroup.requiredTargetType), weapon, true);
        }
    }

    protected virtual void HandleWeaponFiring(WeaponBase weapon)
    {
        // Firing ends the charge phase, so charge-bound bufs are cancelled. A FIRING group starts
        // its own buf for the weapon's fire time.
        if (bufGroup.eventType == BufGroup.EventType.CHARGING || bufGroup.eventType == BufGroup.EventType.FULLY_CHARGED)
        {
            CancelEventBuf(); // Cancel charging activation buf if firing starts
        }
        else if (bufGroup.eventType == BufGroup.EventType.FIRING)
        {
            ActivateBufGroup(weapon.GetMyBufTargets(bufGroup.requiredTargetType), weapon, true, weapon.fireTime.FloatValue);
        }
    }

    protected virtual void HandleWeaponShot(WeaponBase weapon, int prevShotCount)
    {
        if (bufGroup.eventType == BufGroup.EventType.PER_SHOT)
        {
            // Fires once per shot and is not event-based, so several shots in a row each replace
            // the previous instance on a target.
            ActivateBufGroup(weapon.GetMyBufTargets(bufGroup.requiredTargetType), weapon, false);
        }
    }

    protected virtual void HandleWeaponDamagedTarget(StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount, Component damageSource)
    {
        // Example with weapon damage 10: an amount of 0 meets ON_TARGET_BLOCKED. An amount of 4
        // that leaves the target at health 6 meets ON_TARGET_HIT, ON_TARGET_DAMAGE and both
        // NON_LETHAL variants. Health 0 afterwards meets ON_TARGET_KILLED.
        if (bufGroup.eventType == BufGroup.EventType.ON_TARGET_HIT ||
            (bufGroup.eventType == BufGroup.EventType.ON_TARGET_NON_LETHAL_HIT && characterHit.health.IntValue > 0) ||
		    (bufGroup.eventType == BufGroup.EventType.ON_TARGET_DAMAGE && amount > 0) ||
            (bufGroup.eventType == BufGroup.EventType.ON_TARGET_NON_LETHAL_DAMAGE && amount > 0 && characterHit.health.IntValue > 0) ||
            (bufGroup.eventType == BufGroup.EventType.ON_TARGET_BLOCKED && amount <= 0 && weapon.damage.IntValue > 0) ||
            (bufGroup.eventType == BufGroup.EventType.ON_TARGET_KILLED && characterHit.health.IntValue <= 0)
        )
        {
            // SELF sends the buf to the attacker and any other target type sends it to the
            // character that was hit. The activator is the damage source, not the weapon.
            if (bufGroup.requiredTargetType == StatBase.TargetType.SELF)
            {
                if (weaponOwner == null)
                {
                    return;
                }
                ActivateBufGroup(GetAsArray(weaponOwner), damageSource, false);
            }
            else
            {
                ActivateBufGroup(GetAsArray(characterHit), damageSource, false);
            }
        }
    }

    protected virtual void HandleWeaponExitFiring(WeaponBase weapon, float time)
    {
        // Leaving fire ends charge- and fire-bound bufs. An EXITING group starts its buf for the
        // weapon's exit time.
        if (bufGroup.eventType == BufGroup.EventType.CHARGING || bufGroup.eventType == BufGroup.EventType.FULLY_CHARGED || bufGroup.eventType == BufGroup.EventType.FIRING)
        {
            CancelEventBuf();   // Cancel charging activation buf if firing is canceled/no ammo
        }
        else if (bufGroup.eventType == BufGroup.EventType.EXITING)
        {
            ActivateBufGroup(weapon.GetMyBufTargets(bufGroup.requiredTargetType), weapon, true, weapon.exitTime.FloatValue);
        }
    }

    protected virtual void HandleWeaponStartCoolDown(WeaponBase weapon, float time)
    {
        // A COOLDOWN buf lasts for the weapon's cooldown time. The start of a cooldown also ends
        // any zero-duration EXITING buf.
        if (bufGroup.eventType == BufGroup.EventType.COOLDOWN)
        {
            ActivateBufGroup(weapon.GetMyBufTargets(bufGroup.requiredTargetType), weapon, true, weapon.cooldownTime.FloatValue);
        }
        else if (bufGroup.eventType == BufGroup.EventType.EXITING)
        {
            CancelEventBuf();
        }
    }

    protected virtual void HandleWeaponEndCoolDown(WeaponBase weapon)
    {
        if (bufGroup.eventType == BufGroup.EventType.COOLDOWN)
        {
            // Ends the cooldown buf early if the weapon's cooldown finishes before the buf's own
            // timer does.
            CancelEventBuf();
        }
    }

    protected virtual void HandleCharacterDamagedByWeapon(StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount)
    {
        // This mirrors the target-hit rules from the victim's side. ON_SELF_KILLED also needs a
        // positive amount, so a blocked hit on a character already at 0 health does not count as a
        // kill.
        if (bufGroup.eventType == BufGroup.EventType.ON_SELF_HIT ||
            (bufGroup.eventType == BufGroup.EventType.ON_SELF_DAMAGE && amount > 0) ||
            (bufGroup.eventType == BufGroup.EventType.ON_SELF_BLOCKED && amount <= 0 && weapon.damage.IntValue > 0) ||
            (bufGroup.eventType == BufGroup.EventType.ON_SELF_KILLED && amount > 0 && characterHit.health.IntValue <= 0)
        )
        {
            // Here ENEMY_TARGET means the attacker, because the owner of these stats is the one
            // that was hit. Every other target type buffs the character that was hit.
            if (bufGroup.requiredTargetType == StatBase.TargetType.ENEMY_TARGET)
            {
                if (weaponOwner == null)
                {
                    return;
                }
                ActivateBufGroup(GetAsArray(weaponOwner), weapon, false);
            }
            else
            {
                ActivateBufGroup(GetAsArray(characterHit), weapon, false);
            }
        }
    }

    protected virtual void HandleWeaponVolumeTargetChanged(StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, bool entered)
    {
        // Enter and exit groups apply a buf that runs on its own duration. WHILE_TARGET_IN_VOLUME
        // instead ties the buf to the target's stay inside the volume.
        if ((entered && bufGroup.eventType == BufGroup.EventType.ON_TARGET_ENTER_VOLUME) || (!entered && bufGroup.eventType == BufGroup.EventType.ON_TARGET_EXIT_VOLUME))
        {
            if (bufGroup.requiredTargetType == StatBase.TargetType.SELF)
            {
                if (weaponOwner == null)
                {
                    return;
                }
                ActivateBufGroup(GetAsArray(weaponOwner), weapon, false);
            }
            else
            {
                ActivateBufGroup(GetAsArray(characterHit), weapon, false);
            }
        }
        else if (bufGroup.eventType == BufGroup.EventType.WHILE_TARGET_IN_VOLUME)
        {
            StatCharacter buffTarget = characterHit;
            if (bufGroup.requiredTargetType == StatBase.TargetType.SELF)
            {
                // With SELF, the owner is buffed while any character is inside the volume, and
                // each exit cancels the owner's buf.
                buffTarget = weaponOwner;
            }
            if (entered)
            {
                ActivateBufGroup(GetAsArray(buffTarget), weapon, true);
            }
            else
            {
                AppliedBufGroupInstance instance = null;
                // Only the buf recorded for that stat is cancelled. A target with no recorded buf
                // is ignored.
                activeBufInstances.TryGetValue(buffTarget.GetInstanceID(), out instance);
                if (instance != null)
                {
                    instance.CancelBuf();
                }
            }
        }
    }

    protected virtual void HandleHealthStatChanged(int delta, int newValue, int maxValue)
    {
        if (bufGroup.eventType == BufGroup.EventType.EQUIPPED_NO_DMG)
        {
            // Only damage matters; healing and a delta of 0 leave the timer alone.
            if (delta < 0)  // Loss of health
            {
                // The buf is cancelled only on the first hit of a quiet period. Later hits just
                // restart the countdown. Example with timeForNoDamageEffects 3: hits at t=0 and
                // t=1 cancel once, and the buf returns at t=4.
                if (waitingTime <= 0)
                {
                    AppliedBufGroupInstance appliedInstance = null;
                    activeBufInstances.TryGetValue(stats.GetInstanceID(), out appliedInstance);
                    if (appliedInstance != null)
                    {
                        appliedInstance.CancelBuf();
                    }
                }

                // With a value of 0 or less the countdown never starts, so Update does not reapply
                // the buf.
                waitingTime = bufGroup.timeForNoDamageEffects;
            }
        }
    }

    protected void WarnEquipBufTargetTypes()
    {
    }

    protected void FormattedLogError(string msg)
    {
    }

    public virtual void HookUpEvents()
    {
        // Each case subscribes only the events its handlers need. Each case that needs a weapon or
        // a character returns before subscribing when that object is missing.
        switch (bufGroup.eventType)
        {
            case BufGroup.EventType.EQUIPPED_NO_DMG:
                {
                    StatCharacter targetCharacter = stats as StatCharacter;
                    // The health stat is looked up by its label on the stats object. Both it and a
                    // character owner are required before the subscription.
                    StatBase.StatIntValue healthStat = stats.GetIntStatValue(StatCharacter.healthLabel);
                    if (healthStat == null || targetCharacter == null)
                    {
                        FormattedLogError("A BufGroup with an 'Equip, no damage' style activation is not attached to a character.");
                        return;
                    }
                    healthStat.OnStatChanged += HandleHealthStatChanged;
                    // No damage has been taken at equip time, so the buf starts at once.
                    HandleEquipped();
                }
                break;
            case BufGroup.EventType.CHARGING:
                if (weapon == null)
                {
                    FormattedLogError("A BufGroup with a CHARGING type activation is not attached to a weapon.");
                    return;
                }
                // Firing, exit and interrupt are also subscribed so that a charge buf can end when
                // the charge phase ends.
                weapon.OnWeaponStartChargeUp += HandleWeaponCharging;
                weapon.OnWeaponFiring += HandleWeaponFiring;
                weapon.OnWeaponStartExitFiring += HandleWeaponExitFiring;
                weapon.OnWeaponInterrupted += HandleWeaponInterrupted;
                break;
            case BufGroup.EventType.FULLY_CHARGED:
                if (weapon == null)
                {
                    FormattedLogError("A BufGroup with a FULLY_CHARGED type activation is not attached to a weapon.");
                    return;
                }
                // The same companion events as for CHARGING, so that the fully-charged buf ends
                // when firing starts, stops or is interrupted.
                weapon.OnWeaponFullyCharged += HandleWeaponFullyCharged;
                weapon.OnWeaponFiring += HandleWeaponFiring;
                weapon.OnWeaponStartExitFiring += HandleWeaponExitFiring;
                weapon.OnWeaponInterrupted += HandleWeaponInterrupted;
                break;
            case BufGroup.EventType.FIRING:
                if (weapon == null)
                {
                    FormattedLogError("A BufGroup with a FIRING or PER_SHOT type activation is not attached to a weapon.");
                    return;
                }
                // Exit and interrupt let a zero-duration fire buf end along with the firing.
                weapon.OnWeaponFiring += HandleWeaponFiring;
                weapon.OnWeaponStartExitFiring += HandleWeaponExitFiring;
                weapon.OnWeaponInterrupted += HandleWeaponInterrupted;
                break;
            case BufGroup.EventType.COOLDOWN:
                if (weapon == null)
                {
                    FormattedLogError("A BufGroup with a weapon style activation is not attached to a weapon.");
                    return;
                }
                // The end of the cooldown is needed to cancel the cooldown buf.
                weapon.OnWeaponStartCoolDown += HandleWeaponStartCoolDown;
                weapon.OnWeaponEndCoolDown += HandleWeaponEndCoolDown;
                break;
            case BufGroup.EventType.PER_SHOT:
                if (weapon == null)
                {
                    FormattedLogError("A BufGroup with a FIRING or PER_SHOT type activation is not attached to a weapon.");
                    return;
                }
                weapon.OnWeaponShot += HandleWeaponShot;
                break;
            case BufGroup.EventType.ON_SELF_HIT:
            case BufGroup.EventType.ON_SELF_DAMAGE:
            case BufGroup.EventType.ON_SELF_BLOCKED:
            case BufGroup.EventType.ON_SELF_KILLED:
                {
                    StatCharacter targetCharacter = stats as StatCharacter;
                    if (targetCharacter == null)
                    {
                        FormattedLogError("A BufGroup with a self hit by weapon style activation is not attached to a character.");
                        return;
                    }

                    // Self-hit events come from the character itself, so no weapon is needed.
                    targetCharacter.OnCharacterDamagedByWeapon += HandleCharacterDamagedByWeapon;
                }
                break;
            case BufGroup.EventType.ON_TARGET_HIT:
            case BufGroup.EventType.ON_TARGET_DAMAGE:
            case BufGroup.EventType.ON_TARGET_BLOCKED:
            case BufGroup.EventType.ON_TARGET_KILLED:
            case BufGroup.EventType.ON_TARGET_NON_LETHAL_HIT:
            case BufGroup.EventType.ON_TARGET_NON_LETHAL_DAMAGE:
                if (weapon == null)
                {
                    FormattedLogError("A BufGroup with a TARGET_ON_HIT, TARGET_ON_DAMAGE or TARGET_ON_BLOCKED activation is not attached to a weapon.");
                    return;
                }
                // Target-hit events come from the weapon that dealt the damage, so this branch
                // needs a weapon.
                weapon.OnWeaponDamagedTarget += HandleWeaponDamagedTarget;
                break;
            case BufGroup.EventType.AURA:
                FormattedLogError("BufGroup.EventType.AURA is not yet implemented.");
                break;
            case BufGroup.EventType.EQUIPPED:
                // Applies the buf once with no subscription. UnHookEvents has no matching step for
                // this case.
                HandleEquipped();
                break;
            case BufGroup.EventType.EXITING:
                if (weapon == null)
                {
                    FormattedLogError("A BufGroup with a weapon style activation is not attached to a weapon.");
                    return;
                }
                // The cooldown start is subscribed so that an EXITING buf can end when the weapon
                // moves into cooldown.
                weapon.OnWeaponStartExitFiring += HandleWeaponExitFiring;
                weapon.OnWeaponStartCoolDown += HandleWeaponStartCoolDown;
                break;
            case BufGroup.EventType.MISSFIRE:
                if (weapon == null)
                {
                    FormattedLogError("A BufGroup with a weapon style activation is not attached to a weapon.");
                    return;
                }
                weapon.OnWeaponMissfire += HandleWeaponMissfiring;
                break;
            case BufGroup.EventType.INTERRUPT:
                if (weapon == null)
                {
                    FormattedLogError("A BufGroup with a weapon style activation is not attached to a weapon.");
                    return;
                }
                weapon.OnWeaponInterrupted += HandleWeaponInterrupted;
                break;
            case BufGroup.EventType.INTERRUPT_CHARGE_UP:
                if (weapon == null)
                {
                    FormattedLogError("A BufGroup with a weapon style activation is not attached to a weapon.");
                    return;
                }
                weapon.OnWeaponChargeUpInterrupted += HandleWeaponChargeUpInterrupted;
                break;
            case BufGroup.EventType.INTERRUPT_FIRING:
                if (weapon == null)
                {
                    FormattedLogError("A BufGroup with a weapon style activation is not attached to a weapon.");
                    return;
                }
                weapon.OnWeaponFiringInterrupted += HandleWeaponFiringInterrupted;
                break;
            case BufGroup.EventType.ON_TARGET_ENTER_VOLUME:
            case BufGroup.EventType.ON_TARGET_EXIT_VOLUME:
                if (weapon == null)
                {
                    FormattedLogError("A BufGroup with a weapon style activation is not attached to a weapon.");
                    return;
                }
                // The volume events exist only on WeaponVolume, so any other weapon type stops
                // here without subscribing.
                if (weapon is WeaponVolume)
                {
                    (weapon as WeaponVolume).OnWeaponVolumeTargetChanged += HandleWeaponVolumeTargetChanged;
                }
                else
                {
                    FormattedLogError("A BufGroup with an invalid weapon type found, expected WeaponVolume.");
                    return;
                }
                break;
            case BufGroup.EventType.WHILE_TARGET_IN_VOLUME:
                if (weapon == null)
                {
                    FormattedLogError("A BufGroup with a weapon style activation is not attached to a weapon.");
                    return;
                }
                if (weapon is WeaponVolume)
                {
                    (weapon as WeaponVolume).OnWeaponVolumeTargetChanged += HandleWeaponVolumeTargetChanged;
                }
                else
                {
                    FormattedLogError("A BufGroup with an invalid weapon type found, expected WeaponVolume.");
                    return;
                }
                break;
            default:
                FormattedLogError("BufGroupInstance found an unrecognized EventType: " + bufGroup.eventType.ToString());
                break;
        }
    }

    public virtual void UnHookEvents()
    {
        // The cases mirror HookUpEvents. Null checks replace the early returns, so calling this
        // after a failed hook-up is harmless.
        switch (bufGroup.eventType)
        {
            case BufGroup.EventType.EQUIPPED_NO_DMG:
                {
                    StatBase.StatIntValue healthStat = stats.GetIntStatValue(StatCharacter.healthLabel);
                    // The health stat is looked up again, not cached, so it must still exist under
                    // the same label for the handler to be removed.
                    if (healthStat != null)
                    {
                        healthStat.OnStatChanged -= HandleHealthStatChanged;
                    }
                }
                break;
            case BufGroup.EventType.CHARGING:
                if (weapon != null)
                {
                    weapon.OnWeaponStartChargeUp -= HandleWeaponCharging;
                    weapon.OnWeaponFiring -= HandleWeaponFiring;
                    weapon.OnWeaponStartExitFiring -= HandleWeaponExitFiring;
                    weapon.OnWeaponInterrupted -= HandleWeaponInterrupted;
                }
                break;
            case BufGroup.EventType.FULLY_CHARGED:
                if (weapon != null)
                {
                    weapon.OnWeaponFullyCharged -= HandleWeaponFullyCharged;
                    weapon.OnWeaponFiring -= HandleWeaponFiring;
                    weapon.OnWeaponStartExitFiring -= HandleWeaponExitFiring;
                    weapon.OnWeaponInterrupted -= HandleWeaponInterrupted;
                }
                break;
            case BufGroup.EventType.FIRING:
                if (weapon != null)
                {
                    weapon.OnWeaponFiring -= HandleWeaponFiring;
                    weapon.OnWeaponStartExitFiring -= HandleWeaponExitFiring;
                    weapon.OnWeaponInterrupted -= HandleWeaponInterrupted;
                }
                break;
            case BufGroup.EventType.COOLDOWN:
                if (weapon != null)
                {
                    weapon.OnWeaponStartCoolDown -= HandleWeaponStartCoolDown;
                    weapon.OnWeaponEndCoolDown -= HandleWeaponEndCoolDown;
                }
                break;
            case BufGroup.EventType.PER_SHOT:
                if (weapon != null)
                {
                    weapon.OnWeaponShot -= HandleWeaponShot;
                }
                break;
            case BufGroup.EventType.ON_SELF_HIT:
            case BufGroup.EventType.ON_SELF_DAMAGE:
            case BufGroup.EventType.ON_SELF_BLOCKED:
            case BufGroup.EventType.ON_SELF_KILLED:
                {
                    StatCharacter targetCharacter = stats as StatCharacter;
                    if (targetCharacter != null)
                    {
                        targetCharacter.OnCharacterDamagedByWeapon -= HandleCharacterDamagedByWeapon;
                    }
                }
                break;
            case BufGroup.EventType.ON_TARGET_HIT:
            case BufGroup.EventType.ON_TARGET_DAMAGE:
            case BufGroup.EventType.ON_TARGET_BLOCKED:
            case BufGroup.EventType.ON_TARGET_KILLED:
            case BufGroup.EventType.ON_TARGET_NON_LETHAL_HIT:
            case BufGroup.EventType.ON_TARGET_NON_LETHAL_DAMAGE:
                if (weapon != null)
                {
                    weapon.OnWeaponDamagedTarget -= HandleWeaponDamagedTarget;
                }
                break;
            case BufGroup.EventType.AURA:
                Debug.LogError("BufGroup.EventType.AURA is not yet implemented.", bufGroup.gameObject);
                break;
            case BufGroup.EventType.EXITING:
                if (weapon != null)
                {
                    weapon.OnWeaponStartExitFiring -= HandleWeaponExitFiring;
                    weapon.OnWeaponStartCoolDown -= HandleWeaponStartCoolDown;
                }
                break;
            case BufGroup.EventType.MISSFIRE:
                if (weapon != null)
                {
                    weapon.OnWeaponMissfire -= HandleWeaponMissfiring;
                }
                break;
            case BufGroup.EventType.INTERRUPT:
                if (weapon != null)
                {
                    weapon.OnWeaponInterrupted -= HandleWeaponInterrupted;
                }
                break;
            case BufGroup.EventType.INTERRUPT_CHARGE_UP:
                if (weapon != null)
                {
                    weapon.OnWeaponChargeUpInterrupted -= HandleWeaponChargeUpInterrupted;
                }
                break;
            case BufGroup.EventType.INTERRUPT_FIRING:
                if (weapon != null)
                {
                    weapon.OnWeaponFiringInterrupted -= HandleWeaponFiringInterrupted;
                }
                break;
            case BufGroup.EventType.ON_TARGET_ENTER_VOLUME:
            case BufGroup.EventType.ON_TARGET_EXIT_VOLUME:
            case BufGroup.EventType.WHILE_TARGET_IN_VOLUME:
                // A single removal covers all three volume event types because they share one
                // handler.
                if (weapon != null && weapon is WeaponVolume)
                {
                    (weapon as WeaponVolume).OnWeaponVolumeTargetChanged -= HandleWeaponVolumeTargetChanged;
                }
                break;
            case BufGroup.EventType.EQUIPPED:
                break;
        }

        // A zero or negative duration means the buf lasts only as long as its triggering event.
        // Once the events are gone, every running instance is cancelled so none stays on forever.
        if (bufGroup.duration <= 0.0f)
        {
            CancelAllBuf();
        }
    }

    public virtual void ReHookUpEvents()
    {
        // Unhooking first keeps a handler from being added twice, because each += on an event adds
        // another delegate. It also cancels zero-duration bufs before they are reapplied.
        UnHookEvents();
        HookUpEvents();
    }

    public virtual void ActivateBufGroup(StatBase[] target, Component activator, bool eventBased, float eventDuration = 0.0f)
    {
        // Checked on every activation, so disabling the group stops new bufs without
        // unsubscribing.
        if (!IsSourceBufGroupEnabled)
        {
            return;
        }

        // If this is a Weapon Buf, force stat target to be owner weapon stat instead.
        targetStats = target;
        if (bufGroup.UsesWeaponStats())
        {
            if (weapon == null)
            {
                return;
            }
            // Weapon-stat groups ignore the passed targets and buff only the owning weapon's
            // stats.
            targetStats = GetAsArray(weapon.Stats);
        }
        else
        {
            targetStats = target;
        }

        // Do this against all provided stat targets
        foreach (StatBase stat in targetStats)
        {
            // A roll is made for each target separately. Example with chance 0.25: Random.value
            // returns a number from 0 to 1, a roll above 0.25 skips the target, so about a quarter
            // of targets get the buf.
            if (BufGroup.chanceToApply != 1.0f)
            {
                if (UnityEngine.Random.value > BufGroup.chanceToApply)
                    continue;
            }

            // With ON_DEATH cleanup, characters already at 0 health or below are skipped.
            // Non-character stats always pass this check.
            if (BufGroup.cleanupType == BufGroup.CleanupType.ON_DEATH)
            {
                StatCharacter statChar = stat as StatCharacter;
                if (statChar && statChar.health.IntValue <= 0)
                    continue;
            }

            // If we are already running this buf on said character, cancel existing effect
            AppliedBufGroupInstance instance = null;
            // The old instance is cancelled before a new one is created. This keeps one buf per
            // target and restarts its timer instead of stacking.
            activeBufInstances.TryGetValue(stat.GetInstanceID(), out instance);
            if (instance != null)
            {
                instance.CancelBuf();
            }

            // Create AppliedBufGroupInstance and run it.
            instance = stat.GetAppliedBufGroupInstance(this);
            if (instance != null)
            {
                activeBufInstances[stat.GetInstanceID()] = instance;
                // The activator is passed through, and eventDuration matters only when eventBased
                // is true.
                instance.RunBuf(eventBased, eventDuration, activator);
            }
        }
    }

    protected void CancelEventBuf()
    {
        // Bufs with a positive duration are left to run out on their own. Only the targets of the
        // last activation are looked at, so a buf on an earlier target stays.
        if (bufGroup.duration <= 0.0f && targetStats != null)
        {
            foreach (StatBase stat in targetStats)
            {
                AppliedBufGroupInstance instance = null;
                activeBufInstances.TryGetValue(stat.GetInstanceID(), out instance);
                if (instance != null)
                {
                    instance.CancelBuf();
                }
            }
        }
    }

    public void DetachBuf(StatBase stat)
    {
        // Only the dictionary entry is removed; the buf itself is not cancelled here. A null stat
        // is ignored.
        if (stat != null)
        {
            activeBufInstances.Remove(stat.GetInstanceID());
        }
    }

    public void CancelAllBuf()
    {
        // The values are copied to an array first so the loop does not walk the dictionary itself.
        // That keeps the loop valid if cancelling changes the dictionary, as DetachBuf does.
        AppliedBufGroupInstance[] instances = new AppliedBufGroupInstance[activeBufInstances.Count];
        activeBufInstances.Values.CopyTo(instances, 0);
        foreach (AppliedBufGroupInstance instance in instances)
        {
            if (instance != null)
            {
                instance.CancelBuf();
            }
        }
    }

    /// <summary>
    /// Note that an output value of 0 means this buffgroup is not active.
    /// </summary>
    public float GetRemainingBufDuration()
    {
        float output = 0;
        // Returns the longest remaining time across all targets. Example: entries with 2.5 and 4
        // seconds left give 4. An empty dictionary gives 0.
        foreach (AppliedBufGroupInstance buf in activeBufInstances.Values)
        {
            float remaining = buf.GetRemainingBufDuration();
            if (remaining > output)
            {
                output = remaining;
            }
        }

        return output;
    }
}
