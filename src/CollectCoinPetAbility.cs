/*
 * Sends the pet to the nearest loot within range of its owner and starts pulling that loot toward
 * the player. The target is chosen when execution starts, through PopulateDefaultParameters and
 * the base class's GetClosestTarget. The ability reports ready only while such loot exists. Loot
 * that is already being pulled is filtered out by IsValidTarget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CollectCoinPetAbility : PetAbility
{
	public float collectMoveSpeed = 6;
	public float collectDistance = 0.5f;
	public float maxTargetDistance = 10;

	public override bool AbilityReady
	{
		get
		{
			// GetClosestTarget returns null when nothing qualifies, and a null Unity object
			// converts to false here.
			return base.AbilityReady && GetClosestTarget<LootTableController>(maxTargetDistance);
		}
	}

	public override void Init()
	{
		base.Init();
		
		// Play the pet's action animation whenever its weapon damages a target.
		if( weapon != null )
		{
			// Removing the handler before adding it keeps a single subscription if Init runs more
			// than once.
			weapon.OnWeaponDamagedTarget -= OnWeaponDamagedTarget;
			weapon.OnWeaponDamagedTarget += OnWeaponDamagedTarget;
		}
	}
	
	private void OnWeaponDamagedTarget(StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount, UnityEngine.Component damageSource)
	{
		Pet.animController.SetTrigger("Action");
	}

	protected override void PopulateDefaultParameters (ref Dictionary<string, object> parameters)
	{
		base.PopulateDefaultParameters (ref parameters);
		parameters["Target"] = GetClosestTarget<LootTableController>(maxTargetDistance);
	}

	override protected IEnumerator ExecuteAbility(Dictionary<string, object> parameters = null)
	{
		// The base StartExecution always runs PopulateDefaultParameters first, so "Target" is
		// always present, though it may be null.
		LootTableController target = (LootTableController)parameters["Target"];
		if( target != null )
		{
			// The position is read once, so the pet heads to where the loot was when it started
			// moving.
			Vector3 moveToPos = target.transform.position;
			while( !Pet.MoveTowardsPoint( moveToPos, collectMoveSpeed, new Vector3(1, 0, 0), collectDistance ) )
			{
				yield return null;
			}
			// This is reached only after MoveTowardsPoint returns true, which it is called each
			// frame until it does.
			target.AttrackTowardsPlayer();
		}
	}

	protected override bool IsValidTarget (MonoBehaviour target)
	{
		// For loot, only the attract flag is checked; the base checks apply to other types.
		if( target is LootTableController )
		{
			// skip loot that is already being pulled towards the player
			return !(target as LootTableController).PlayerAttractActive;
		}
		return base.IsValidTarget (target);
	}
}
