/*
 * Extends a buf group instance so that posture and NPC-phase changes can trigger or cancel the
 * group, and so that each overridden base event handler first checks qualifier flags. HookUpEvents
 * subscribes OnPostureChanged to the stats and OnPhaseChanged to the owning NPCController
 * according to the group's event type, and UnHookEvents mirrors it; other event types go to the
 * base. The handlers compare previous and current posture or phase against
 * BufGroupJaltaria.requiredPosture and requiredPhase. Each overridden Handle method builds a mask
 * from weapon, self and target qualifiers and calls the base handler only when
 * BufGroupJaltaria.CheckQualifierMask accepts it.
 */
using UnityEngine;

/// <summary>
/// Custom implementation of BufGroupInstance to handle custom conditions.
/// </summary>
public class BufGroupInstanceJaltaria : BufGroupInstance
{
	/// <summary>
	/// Entity found from the stats during initialization; it is the self in qualifier checks and
	/// the target for equip and health events. It stays null when no stats are given.
	/// </summary>
	protected EntityController selfEntity;

	// Wrapped type
	public BufGroupJaltaria BufGroupJaltaria { get { return (BufGroupJaltaria)this.BufGroup; } }

	/// <summary>
	/// The current NPCPhase of the NPC that owns stats. Returns -1 if stats is null or the owner is not an NPC.
	/// </summary>
	public int NPCPhase
	{
		// Reads the phase from the NPCController on each call rather than caching it, so posture
		// handlers see the current phase.
		get
		{
			StatCharacterJaltaria statsJaltaria = this.stats as StatCharacterJaltaria;
			if ( statsJaltaria != null && statsJaltaria.EntityOwner is NPCController )
			{
				return ((NPCController)statsJaltaria.EntityOwner).CurrentPhase;
			}

			return -1;
		}
	}

	public override void InitializeBufGroupInstance( BufGroup _bufGroup, StatBase _stats, WeaponBase _weapon = null )
	{
		if ( _stats != null )
		{
			// GetComponentInParent searches the stats' GameObject first and then its parents.
			selfEntity = _stats.GetComponentInParent<EntityController>();
		}

		base.InitializeBufGroupInstance( _bufGroup, _stats, _weapon );
	}

	public override void HookUpEvents()
	{
		// The event type decides which sources are subscribed; UnHookEvents uses the same switch
		// so each subscription has a matching removal.
		switch ( bufGroup.eventType )
		{
			case BufGroup.EventType.ON_POSTURE_CHANGED:
			case BufGroup.EventType.DURING_POSTURE:
			// Posture event types require stats to be a StatCharacterJaltaria, because the cast result
			// is used without a check.
			StatCharacterJaltaria statsJaltaria = stats as StatCharacterJaltaria;
			statsJaltaria.OnPostureChanged += OnPostureChanged;
			break;

			case BufGroup.EventType.ON_PHASE_CHANGED:
			case BufGroup.EventType.DURING_PHASE:
			// Phase events exist only on NPCController owners; for any other owner nothing is
			// subscribed, so the group does not fire on phase.
			StatCharacterJaltaria statsNpc = this.stats as StatCharacterJaltaria;
			NPCController controller = statsNpc != null ? statsNpc.EntityOwner as NPCController : null;

			if ( controller != null )
			{
				controller.onPhaseChanged += OnPhaseChanged;
			}
			break;

			// Needs both sources, because a posture change and a phase change each re-evaluate the
			// combined condition.
			case BufGroup.EventType.DURING_PHASE_AND_POSTURE:
			StatCharacterJaltaria statsJaltariaPhasePosture = stats as StatCharacterJaltaria;
			statsJaltariaPhasePosture.OnPostureChanged += OnPostureChanged;

			NPCController controllerPhasePosture = statsJaltariaPhasePosture != null ? statsJaltariaPhasePosture.EntityOwner as NPCController : null;

			if ( controllerPhasePosture != null )
			{
				controllerPhasePosture.onPhaseChanged += OnPhaseChanged;
			}
			break;

			default:
			base.HookUpEvents();
			break;
		}
	}

	public override void UnHookEvents()
	{
		// Must remove exactly what HookUpEvents added for the same eventType, otherwise the
		// handlers stay subscribed after the instance is unhooked.
		switch ( bufGroup.eventType )
		{
			case BufGroup.EventType.ON_POSTURE_CHANGED:
			case BufGroup.EventType.DURING_POSTURE:
			StatCharacterJaltaria statsJaltaria = stats as StatCharacterJaltaria;
			statsJaltaria.OnPostureChanged -= OnPostureChanged;
			break;
			case BufGroup.EventType.ON_PHASE_CHANGED:
			case BufGroup.EventType.DURING_PHASE:
			StatCharacterJaltaria statsNpc = this.stats as StatCharacterJaltaria;
			NPCController controller = statsNpc != null ? statsNpc.EntityOwner as NPCController : null;

			if ( controller != null )
			{
				controller.onPhaseChanged -= OnPhaseChanged;
			}
			break;

			case BufGroup.EventType.DURING_PHASE_AND_POSTURE:
			StatCharacterJaltaria statsJaltariaPhasePosture = stats as StatCharacterJaltaria;
			statsJaltariaPhasePosture.OnPostureChanged -= OnPostureChanged;

			NPCController controllerPhasePosture = statsJaltariaPhasePosture != null ? statsJaltariaPhasePosture.EntityOwner as NPCController : null;

			if ( controllerPhasePosture != null )
			{
				controllerPhasePosture.onPhaseChanged -= OnPhaseChanged;
			}
			break;

			default:
			base.UnHookEvents();
			break;
		}
	}

	/// <summary>
	/// Returns whether or not CurrentPosture matches requiredPosture.
	/// </summary>
	/// <returns><c>true</c>, if matches required state was done, <c>false</c> otherwise.</returns>
	private bool DoesMatchRequiredPosture( CharacterPosture posture )
	{
		// CharacterPosture.ANY acts as a wildcard that matches every posture.
		return BufGroupJaltaria.requiredPosture == posture
			|| BufGroupJaltaria.requiredPosture == CharacterPosture.ANY;
	}

	/// <summary>
	/// Returns whether or not NPCPhase matches requiredPhase.
	/// </summary>
	/// <returns><c>true</c>, if matches required state was done, <c>false</c> otherwise.</returns>
	private bool DoesMatchRequiredPhase( int phase )
	{
		// A negative requiredPhase is a wildcard. For example, requiredPhase 2 matches only phase
		// 2, while the default -1 matches any phase, including the -1 that NPCPhase reports for
		// non-NPC owners.
		return BufGroupJaltaria.requiredPhase == phase
			|| BufGroupJaltaria.requiredPhase < 0;
	}

	private bool DoesMatchRequiredPostureAndPhase( CharacterPosture posture, int phase )
	{
		// Both conditions must hold; a wildcard on one side reduces the check to the other side.
		return DoesMatchRequiredPosture( posture ) && DoesMatchRequiredPhase( phase );
	}

	/// <summary>
	/// Handles all 3 posture events: ON, DURING, DURING & Phase.
	/// </summary>
	/// <param name="statsJaltaria">Stats jaltaria.</param>
	/// <param name="previousPosture">Previous posture.</param>
	private void OnPostureChanged( StatCharacterJaltaria statsJaltaria, CharacterPosture previousPosture )
	{
		// The ON type fires on every posture change that lands on a matching posture, passing
		// false for the flag that the DURING types pass as true.
		if ( bufGroup.eventType == BufGroup.EventType.ON_POSTURE_CHANGED )
		{
			if ( DoesMatchRequiredPosture( statsJaltaria.Posture ) )
			{
				ActivateBufGroup( GetAsArray( statsJaltaria ), statsJaltaria, false );
			}
		}
		else if ( bufGroup.eventType == BufGroup.EventType.DURING_POSTURE )
		{
			// DURING types are edge-triggered: they activate on entering the required posture and
			// cancel on leaving it, and do nothing when moving between two matching or two
			// non-matching postures. With requiredPosture ANY both values are always true, so
			// posture changes never activate or cancel.
			bool wasMatch = DoesMatchRequiredPosture( previousPosture );
			bool isMatch = DoesMatchRequiredPosture( statsJaltaria.Posture );

			if ( !wasMatch && isMatch == true )
			{
				ActivateBufGroup( GetAsArray( statsJaltaria ), statsJaltaria, true );
			}
			else if ( wasMatch == true && isMatch == false )
			{
				CancelEventBuf();
			}
		}
		// DURING_PHASE_AND_POSTURE
		else if ( bufGroup.eventType == BufGroup.EventType.DURING_PHASE_AND_POSTURE )
		{
			// A posture change does not change the phase, so the current NPCPhase is used for both
			// the old and the new evaluation.
			bool wasMatch = DoesMatchRequiredPostureAndPhase( previousPosture, this.NPCPhase );
			bool isMatch = DoesMatchRequiredPostureAndPhase( statsJaltaria.Posture, this.NPCPhase );

			if ( !wasMatch && isMatch == true )
			{
				ActivateBufGroup( GetAsArray( statsJaltaria ), statsJaltaria, true );
			}
			else if ( wasMatch == true && isMatch == false )
			{
				CancelEventBuf();
			}
		}
	}

	/// <summary>
	/// Handles all 3 phase events: ON, DURING, DURING & Posture.
	/// </summary>
	/// <param name="controller">Controller.</param>
	/// <param name="previousPhase">Previous phase.</param>
	private void OnPhaseChanged( NPCController controller, int previousPhase )
	{
		// Mirrors OnPostureChanged for phases: ON activates whenever the new phase matches, while
		// the DURING types activate or cancel only when the match result flips.
		if ( bufGroup.eventType == BufGroup.EventType.ON_PHASE_CHANGED )
		{
			if ( DoesMatchRequiredPhase( controller.CurrentPhase ) )
			{
				// ON_PHASE_CHANGED passes this instance's stats, while the DURING cases pass
				// controller.Stats.
				ActivateBufGroup( GetAsArray( stats ), controller, false );
			}
		}
		else if ( bufGroup.eventType == BufGroup.EventType.DURING_PHASE )
		{
			bool wasMatch = DoesMatchRequiredPhase( previousPhase );
			bool isMatch = DoesMatchRequiredPhase( controller.CurrentPhase );

			if ( !wasMatch && isMatch == true )
			{
				ActivateBufGroup( GetAsArray( controller.Stats ), controller, true );
			}
			else if ( wasMatch == true && isMatch == false )
			{
				CancelEventBuf();
			}
		}
		// DURING_PHASE_AND_POSTURE
		else if ( bufGroup.eventType == BufGroup.EventType.DURING_PHASE_AND_POSTURE )
		{
			// A phase change does not change the posture, so the current posture is used on both
			// sides. For example, with a matching posture and requiredPhase 3, a change from 2 to
			// 3 activates and a change from 3 to 4 cancels.
			bool wasMatch = DoesMatchRequiredPostureAndPhase( controller.Stats.Posture, previousPhase );
			bool isMatch = DoesMatchRequiredPostureAndPhase( controller.Stats.Posture, controller.CurrentPhase );

			if ( !wasMatch && isMatch == true )
			{
				ActivateBufGroup( GetAsArray( controller.Stats ), controller, true );
			}
			else if ( wasMatch == true && isMatch == false )
			{
				CancelEventBuf();
			}
		}
	}

	/// <summary>
	/// Sets at most one jetpack flag, and any other weapon yields None. A JetPackWeapon owned by a
	/// player is first swapped for whichever jetpack slot is busy firing, checked in the order
	/// basic, super, ability 1, ability 2, so the flag reflects the jetpack that is firing.
	/// </summary>
	public EventTypeQualifierFlags GetWeaponEventQualifierMask( WeaponBase weapon )
	{
		// Qualify the weapon.
		EventTypeQualifierFlags eventFlags = EventTypeQualifierFlags.None;

		// Check active JetPack firing
		if ( weapon is JetPackWeapon )
		{
			PlayerController player = weapon.EntityOwner as PlayerController;

			if ( player != null )
			{
				if ( player.JetPackBasic != null && player.JetPackBasic.IsBusyFiring )
				{
					weapon = player.JetPackBasic;
				}
				else if ( player.JetPackSuper != null && player.JetPackSuper.IsBusyFiring )
				{
					weapon = player.JetPackSuper;
				}
				else if ( player.JetPackAbility1 != null && player.JetPackAbility1.IsBusyFiring )
				{
					weapon = player.JetPackAbility1;
				}
				else if ( player.JetPackAbility2 != null && player.JetPackAbility2.IsBusyFiring )
				{
					weapon = player.JetPackAbility2;
				}
			}
		}

		// The type checks run in this order and stop at the first hit, so a weapon matching
		// several checks gets only the earliest flag.
		if ( weapon is JetPackSuper )
		{
			eventFlags = eventFlags | EventTypeQualifierFlags.WeaponJetPackSuper;
		}
		else if ( weapon is JetPackBasic )
		{
			eventFlags = eventFlags | EventTypeQualifierFlags.WeaponJetPackBasic;
		}
		else if ( weapon is JetPackAbility )
		{
			eventFlags = eventFlags | EventTypeQualifierFlags.WeaponJetPackAbility;
		}

		return eventFlags;
	}

	/// <summary>
	/// Returns an EventTypeQualifierFlags that represent the state the entity that owns Stats is in.
	/// </summary>
	/// <returns>The self entity event qualifier mask.</returns>
	public EventTypeQualifierFlags GetSelfEntityEventQualifierMask()
	{
		// Qualify self.
		EventTypeQualifierFlags eventFlags = EventTypeQualifierFlags.None;

		// Only an NPC self that is currently deadly adds SelfEntityDeadlyBot; player selves and a
		// null selfEntity add nothing.
		if ( selfEntity is NPCController )
		{
			NPCController selfNpcController = selfEntity as NPCController;

			if ( selfNpcController.IsDeadly )
			{
				eventFlags = eventFlags | EventTypeQualifierFlags.SelfEntityDeadlyBot;
			}
		}

		return eventFlags;
	}

	/// <summary>
	/// Returns an EventTypeQualifierFlags that represent the state the target entity is in.
	/// </summary>
	/// <returns>The entity event qualifier mask.</returns>
	/// <param name="targetEntity">Target entity.</param>
	public EventTypeQualifierFlags GetTargetEntityEventQualifierMask( EntityController targetEntity )
	{
		// Qualify target.
		EventTypeQualifierFlags eventFlags = EventTypeQualifierFlags.None;

		// A null target adds nothing; any non-NPC target, or an NPC that is not a boss, adds
		// TargetEntityNonBoss.
		if ( targetEntity != null )
		{
			if ( !(targetEntity is NPCController) || !((NPCController)targetEntity).IsBoss )
			{
				eventFlags = eventFlags | EventTypeQualifierFlags.TargetEntityNonBoss;
			}
		}

		return eventFlags;
	}

	protected override void HandleEquipped()
	{
		// Equip has no weapon, so only the self flags and the self entity, treated as the target,
		// are combined.
		EventTypeQualifierFlags eventFlags = GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( selfEntity );

		// Returning early skips the base handler entirely, so the buf group does not react to this
		// event.
		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleEquipped();
	}

	protected override void HandleCharacterDamagedByWeapon( StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount )
	{
		// Damage events qualify the character that was hit. For example, a super jetpack hit on a
		// non-boss gives 32 | 512 = 544, which passes a required mask of 544 or 512 but fails one
		// that also needs SelfEntityDeadlyBot (8) unless the self is a deadly NPC.
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( characterHit.GetComponent<EntityController>() );

		// CheckQualifierMask passes when no flags are required, or when every required bit is
		// present in the combined mask.
		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleCharacterDamagedByWeapon( weaponOwner, weapon, characterHit, amount );
	}

	protected override void HandleWeaponDamagedTarget( StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount, Component damageSource )
	{
		// Uses the same qualification as HandleCharacterDamagedByWeapon, with the hit character as
		// the target.
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( characterHit.GetComponent<EntityController>() );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleWeaponDamagedTarget( weaponOwner, weapon, characterHit, amount, damageSource );
	}

	protected override void HandleWeaponMissfiring( WeaponBase weapon )
	{
		// Weapon-state events have no hit character, so the weapon's owner is qualified as the
		// target.
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( weapon.EntityOwner );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleWeaponMissfiring( weapon );
	}

	protected override void HandleWeaponInterrupted( WeaponBase weapon )
	{
		// Follows the same pattern as HandleWeaponMissfiring: the weapon owner is the target, and
		// the base is called only when the mask passes.
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( weapon.EntityOwner );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleWeaponInterrupted( weapon );
	}

	protected override void HandleWeaponChargeUpInterrupted( WeaponBase weapon )
	{
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( weapon.EntityOwner );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleWeaponChargeUpInterrupted( weapon );
	}

	protected override void HandleWeaponFiringInterrupted( WeaponBase weapon )
	{
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( weapon.EntityOwner );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleWeaponFiringInterrupted( weapon );
	}

	protected override void HandleWeaponCharging( WeaponBase weapon, float time )
	{
		// The charging time is forwarded unchanged once the mask passes; the mask does not depend
		// on it.
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( weapon.EntityOwner );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleWeaponCharging( weapon, time );
	}

	protected override void HandleWeaponFullyCharged( WeaponBase weapon )
	{
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( weapon.EntityOwner );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleWeaponFullyCharged( weapon );
	}

	protected override void HandleWeaponFiring( WeaponBase weapon )
	{
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( weapon.EntityOwner );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleWeaponFiring( weapon );
	}

	protected override void HandleWeaponShot( WeaponBase weapon, int prevShotCount )
	{
		// prevShotCount is forwarded unchanged, and the mask does not depend on it.
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( weapon.EntityOwner );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleWeaponShot( weapon, prevShotCount );
	}

	protected override void HandleWeaponExitFiring( WeaponBase weapon, float time )
	{
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( weapon.EntityOwner );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleWeaponExitFiring( weapon, time );
	}

	protected override void HandleWeaponStartCoolDown( WeaponBase weapon, float time )
	{
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( weapon.EntityOwner );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleWeaponStartCoolDown( weapon, time );
	}

	protected override void HandleWeaponEndCoolDown( WeaponBase weapon )
	{
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( weapon.EntityOwner );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleWeaponEndCoolDown( weapon );
	}

	protected override void HandleWeaponVolumeTargetChanged( StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, bool entered )
	{
		// Volume enter and exit events qualify the character inside the volume as the target, as
		// the damage events do.
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( characterHit.GetComponent<EntityController>() );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleWeaponVolumeTargetChanged( weaponOwner, weapon, characterHit, entered );
	}

	protected override void HandleHealthStatChanged( int delta, int newValue, int maxValue )
	{
		// There is no weapon parameter here, so the instance's weapon member is qualified, and the
		// self entity is the target, as in HandleEquipped.
		EventTypeQualifierFlags eventFlags = GetWeaponEventQualifierMask( weapon )
											 | GetSelfEntityEventQualifierMask()
											 | GetTargetEntityEventQualifierMask( selfEntity );

		if ( !BufGroupJaltaria.CheckQualifierMask( eventFlags ) )
		{
			return;
		}

		base.HandleHealthStatChanged( delta, newValue, maxValue );
	}
}
