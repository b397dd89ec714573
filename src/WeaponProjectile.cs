/*
 * Fires projectiles spawned from the shared "Projectiles" pool, one per fire in the base
 * FireAllProjectiles, which subclasses may override to fire more. Each projectile draws a fresh
 * accuracy rotation into lastShotAccuracyAdjustment, which the aim properties read.
 * Projectile.Fire is called before the optional offset is added to its position. A homing helper
 * on the projectile is aimed at the nav point if one is set, and otherwise at the target
 * controller.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponProjectile : WeaponBase {

	public int projectilePoolSize = 3;
	public bool useWeaponPitch;
    public Transform projectilePrefab;
	
	protected Quaternion lastShotAccuracyAdjustment;

	protected StatBase.StatFloatValue projectileSpeedStat;
    
	public static string ProjectilePoolName {
		get { return "Projectiles"; }
	}
	public static PrefabSpawnPool ProjectilePool {
		get { return PrefabSpawnPool.GetSpawnPool(ProjectilePoolName); }
	}
	
	private EntityControllerBase homingTargetController;
	/// <summary>
	/// An explicitly set controller wins; when it is null, the owner's current combat target is
	/// used.
	/// </summary>
	public EntityControllerBase HomingTargetController {
		get {
			if(homingTargetController != null) {
				return homingTargetController;
			}
			else {
				return EntityOwner.CombatTarget;
			}
		}
		set { homingTargetController = value; }
	}
	
	private NavPoint homingTargetNavPoint;
	public NavPoint HomingTargetNavPoint {
		get { return homingTargetNavPoint; }
		set { homingTargetNavPoint = value; }
	}

	public virtual Vector3 FireStartLoc {
		get { return this.transform.position; }
	}
	/// <summary>
	/// The 2D aim is moved into 3D with its x on the z axis, rotated, then read back. With identity
	/// rotations an aim of (1, 0) becomes (0, 0, 1) and returns as (1, 0).
	/// </summary>
	public virtual Vector2 AimVector2D {
		get {
			Vector2 aimVec = EntityOwner.AimVector;
	    
			Vector3 newAimVec = Vector3.zero;
			newAimVec.y = aimVec.y;
			newAimVec.z = aimVec.x;
			newAimVec = lastShotAccuracyAdjustment * newAimVec;
			
			if (useWeaponPitch) {
				// Pitch is the weapon's x Euler angle about an x axis whose sign follows the
				// owner's facing, so the same pitch tilts the shot the same way whichever side the
				// owner faces.
				newAimVec = Quaternion.AngleAxis(this.transform.rotation.eulerAngles.x, new Vector3(EntityOwner.IsFacingRight ? 1.0f : -1.0f, 0.0f, 0.0f)) * newAimVec;
			}
			
			return new Vector2(newAimVec.z, newAimVec.y);
	    }
	}
	public virtual Vector3 AimVector3D {
		get { return EntityOwner.transform.rotation * lastShotAccuracyAdjustment * Vector3.forward; }
	}
    
	public float ProjectileSpeed {
		get { return projectileSpeedStat.FloatValue; }
	}
	
	public override void Init() {
		base.Init();
		
		// The speed stat is read after base.Init, so ProjectileSpeed is meant for use after Init.
		projectileSpeedStat = stats.GetFloatStatValue(StatWeapon.projectileSpeedLabel);
	}

	private void OnSpawnPoolSizeAdjusted(PrefabSpawnPool pool, List<Transform> spawned) {
		foreach (Transform s in spawned) {
			ProjectileBase pb = s.GetComponent<ProjectileBase>();
			if (pb != null) {
				pb.Init();
			}
		}
	}
    
    public ProjectileBase[] FireAllProjectiles(float damageMod) {
		return FireAllProjectiles(damageMod, Vector3.zero);
	}
    public virtual ProjectileBase[] FireAllProjectiles(float damageMod, Vector3 offset) {
		DoFireFx();
		
		// A single-element array is returned; the element is null when the prefab has no
		// ProjectileBase.
		return new ProjectileBase[1] { FireProjectile(damageMod, offset) };
	}
	
	protected ProjectileBase FireProjectile(float damageMod, Vector3 offset) {
		lastShotAccuracyAdjustment = GetAccuracyRotationForRangedShot();
		
		Transform prefab = ProjectilePool.Spawn(projectilePrefab);
		ProjectileBase projectile = prefab.GetComponent<ProjectileBase>();
		if (projectile == null) {
			return null;
		}
		projectile.Fire(this, damageMod);
		// The offset is added after Fire, so it shifts whatever position Fire gives the
		// projectile.
		projectile.transform.position += offset;
		
		HomingProjectileHelper homingHelper = projectile.GetComponent<HomingProjectileHelper>();
		if (homingHelper != null) {
			// A nav point takes precedence; it yields a fixed position instead of a target to
			// follow.
			if (HomingTargetNavPoint != null) {
				homingHelper.TargetPosition = HomingTargetNavPoint.AcquireNewTargetPosition();
			}
			else {
				homingHelper.HomingTarget = HomingTargetController;
			}
		}
		
		return projectile;
	}

	protected override void DoWeaponFire(int prevFireCount, float damageMod) {
		NotifyShot(prevFireCount);

		FireAllProjectiles(damageMod);
	}
}
