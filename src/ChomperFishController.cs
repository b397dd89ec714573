/*
 * Fish enemy that grabs the player with its first weapon. When that weapon damages a player, the
 * fish stuns the player, lowers their time modifier, pulls them toward the weapon volume and
 * carries them along in MoveController. The player is spat out when the weapon leaves the TRACKING
 * to EXIT_FIRING range, and is also released when the player dies or the fish dies, resets or is
 * destroyed. Each grab adds 1 to stun and subtracts 1 from timeMod, and SpitPlayer reverses both
 * once, so the two must stay paired.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class ChomperFishController : NPCController 
{
	public float maxAttackAngle = 30;
	public float spitVelocity = 5;
	
	protected WeaponBase dashWeapon;
	protected PlayerController grabbedPlayer;
	
	public override void Init ()
	{
		base.Init();
		
		// Only weapon slot 0 is used. Removing before adding keeps a single subscription if Init
		// runs again.
		if(dashWeapon == null && weaponSlots.Length > 0 && weaponSlots[0] != null)
		{
			dashWeapon = weaponSlots[0];
			dashWeapon.OnWeaponDamagedTarget -= OnWeaponDamagedTarget;
			dashWeapon.OnWeaponDamagedTarget += OnWeaponDamagedTarget;
		}
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		
		if(dashWeapon != null)
		{
			dashWeapon.OnWeaponDamagedTarget -= OnWeaponDamagedTarget;
			dashWeapon = null;
		}

		if(grabbedPlayer != null)
		{
			SpitPlayer(0);
		}
	}
	
	protected override void Died ()
	{
		base.Died ();
		
		if(grabbedPlayer != null)
		{
			SpitPlayer(0);
		}
	}
	
	private void OnWeaponDamagedTarget (StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount, Component damageSource)
	{
		// Only one player is held at a time; hits landed while holding are ignored.
		if(characterHit != null && grabbedPlayer == null)
		{
			grabbedPlayer = characterHit.GetComponent<PlayerController>();
			if(grabbedPlayer != null)
			{
				grabbedPlayer.Stats.stunCounter.IntAdd += 1;
				grabbedPlayer.Stats.timeMod.FloatAdd -= 1;
				
				grabbedPlayer.ClearVelocity(false);
				if(dashWeapon is WeaponVolume)
				{
					// The volume's position is used as the point to pull toward. The world offset
					// from the player's centre is turned into a screen direction and back into a
					// world move.
					Vector3 direction = (dashWeapon as WeaponVolume).volume.transform.position;
					Vector3 playerCenter = grabbedPlayer.Center;
					
					Vector3 worldDir = direction - playerCenter;
					Vector2 screenDir = grabbedPlayer.CameraVolumeController.GetScreenMoveDir(worldDir);
					
					grabbedPlayer.MoveController(grabbedPlayer.CameraVolumeController.GetWorldMove(screenDir, 1));
				}
				
				if(animController != null)
				{
					animController.SetBool("HasGrabbed", true);
				}
			}
		}
	}
	
	protected override void Update ()
	{
		base.Update ();
		
		if(grabbedPlayer != null)
		{
			// A dead player is dropped without knockback.
			if(grabbedPlayer.IsDead)
			{
				SpitPlayer(0);
			}
			else if(dashWeapon != null)
			{
				// Relies on the enum order: states before TRACKING or after EXIT_FIRING end the
				// grab.
				if(dashWeapon.CurrentState < WeaponBase.WeaponState.TRACKING || dashWeapon.CurrentState > WeaponBase.WeaponState.EXIT_FIRING)
				{
					SpitPlayer();
				}
			}
		}
	}
	
	protected override void ResetRuntime ()
	{
		base.ResetRuntime ();
		
		if(grabbedPlayer != null)
		{
			SpitPlayer(0);
		}
	}
	
	protected void SpitPlayer(float spitVelocityMultiplier = 1)
	{
		if(grabbedPlayer != null)
		{
			grabbedPlayer.ClearVelocity(false);
			// A multiplier of 0 releases without knockback. Any positive value pushes by
			// spitVelocity along the fish's facing, for example (5,0) when facing right with the
			// default.
			if(spitVelocityMultiplier > 0)
			{
				grabbedPlayer.ApplyKnockback((IsFacingRight ? new Vector2(1, 0) : new Vector2(-1, 0)) * spitVelocity);
			}
			
			grabbedPlayer.Stats.stunCounter.IntAdd -= 1;
			grabbedPlayer.Stats.timeMod.FloatAdd += 1;
			
			grabbedPlayer = null;
			if(animController != null)
			{
				animController.SetBool("HasGrabbed", false);
			}
		}
	}

	public override CollisionFlags MoveController (Vector3 moveVec)
	{
		if(grabbedPlayer != null)
		{
			// The held player is moved by the same vector first, so they travel with the fish.
			grabbedPlayer.MoveController(moveVec);
		}
		
		return base.MoveController (moveVec);
	}
	
	public override bool SelectAttackLocation (int weaponSlot, out Vector3 attackLocation, List<SharedVariable> behaviorParams = null)
	{
		if(CombatTarget != null)
		{
			// Range is 3 unless a behavior parameter named AttackRange supplies a float.
			float attackRange = 3;
			
			if(behaviorParams != null)
			{
				for(int x = 0; x < behaviorParams.Count; x++)
				{
					if(behaviorParams[x].Name == "AttackRange")
					{
						attackRange = (float)behaviorParams[x].GetValue();
						break;
					}
				}
			}
			
			Vector2 toTargetDir = CameraVolumeController.GetScreenMoveDir(CombatTarget.Center - Center).normalized;
			
			// Vector2.Angle is unsigned (0 to 180), so pitch is negated for targets above, giving
			// -180 to 180. Pitch from -90 to 90 means the target is on the right. Example:
			// up-right at 45° gives -45, so the right branch runs.
			float pitch = Vector2.Angle(toTargetDir, Vector2.right);
			if(toTargetDir.y > 0)
			{
				pitch = -pitch;
			}

			if(pitch >= -90 && pitch <= 90)
			{
				// Rotates horizontal toward the target by at most maxAttackAngle. With the default
				// 30, a target 60° above becomes 30°. Both vectors have unit length, so the length
				// stays 1.
				Vector2 rotatedDir = Vector3.RotateTowards(Vector3.right, toTargetDir, Mathf.Deg2Rad * maxAttackAngle, 10000);
				attackLocation = Center + CameraVolumeController.GetWorldMove(rotatedDir, attackRange);
			}
			else
			{
				Vector2 rotatedDir = Vector3.RotateTowards(-Vector3.right, toTargetDir, Mathf.Deg2Rad * maxAttackAngle, 10000);
				attackLocation = Center + CameraVolumeController.GetWorldMove(rotatedDir, attackRange);
			}
			
			return true;
		}
		
		// With no combat target, the bot's own centre is returned with false.
		attackLocation = Center;
		return false;
	}
}
