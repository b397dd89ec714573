using UnityEngine;

public class WeaponAimingHelper : MonoBehaviour
{
	public WeaponBase weapon = null;
	
	public Transform aimTransform = null;
	public Transform muzzleTransform = null;
	
	public float aimRotationSpeed = 180.0f;	// Degress per second
	public float aimMaxRotation = 80.0f;	// Degress
	public Animator animController = null;
	public string aimAngleAnimatorParam = string.Empty;
	public float angleUpdateRate = 0.05f;	// How often we get new angle to the target, that consumes a lot of CPU
	protected float angleUpdateTimer = 0.0f;
	public bool aimWhileOnFiring = true;
	public bool aimWhileOnCooldown = true;
	public bool rotateWhileTargetOutOfRange	= false;	// If we should rotate or not if the target is out of range
	protected Transform baseAimTransform = null;
	protected bool aimTransformRenamed = false;
	protected int aimAngleParamId = 0;
	protected float muzzleOffsetFromAimOrigin = 0.35f;
	protected float projectileGravity = -9.8f;
	
	// The angle we need to be at to hit the target
	private float requiredAngle = 0.0f;
	// The angle we rotate to get the above angle
	private float targetAngle = 0.0f;
	private float currentAngle = 0.0f;
	
	public float RequiredAngle { 
		get { return requiredAngle; }
	}
	public float TargetAngle { 
		get { return targetAngle; }
	}
	public float CurrentAngle { 
		get { return currentAngle; }
	}
	
	public bool CanAimAtTarget
	{
		get {
			// Update the angle each X seconds only
			if (angleUpdateTimer <= 0.0f) {
				UpdateTargetAim();
				angleUpdateTimer = angleUpdateRate;
			}
		
			// Exact equality holds because targetAngle is requiredAngle passed through Clamp. With
			// aimMaxRotation 80, a required 95 gives a target of 80, so this is false.
			return requiredAngle == targetAngle;
		}
	}
	
	protected float ProjectileSpeed
	{
		get {
			if (weapon != null && weapon is WeaponProjectile) {
				return (weapon as WeaponProjectile).ProjectileSpeed;
			}
			return 0;
		}
	}
	
	protected void Awake()
	{
		if (aimAngleAnimatorParam.Length > 0) {
			aimAngleParamId = Animator.StringToHash(aimAngleAnimatorParam);
		}
	
		// We separate the control from the animation driven operations
		if (!aimTransformRenamed && aimTransform != null) {
			aimTransformRenamed = true;
			if (aimTransform != null) {
				aimTransform.name = aimTransform.name + "_Controlled";
			}
			
			// A new parent takes over the original local pose. The aim transform is then zeroed
			// under it, so its localRotation is only the aim pitch, and baseAimTransform is the
			// fixed frame that angles are measured from.
			GameObject baseAimObj = new GameObject(aimTransform.name+"_Base");
			baseAimTransform = baseAimObj.transform;
			baseAimTransform.SetParent(aimTransform.parent, false);
			baseAimTransform.localPosition = aimTransform.localPosition;
			baseAimTransform.localRotation = aimTransform.localRotation;
			baseAimTransform.localScale = aimTransform.localScale;
			
			aimTransform.SetParent(baseAimTransform, true);
			aimTransform.localPosition = Vector3.zero;
			aimTransform.localRotation = Quaternion.identity;
			aimTransform.localScale = Vector3.one;
		}
		
		if (aimTransform != null && muzzleTransform != null) {
			// The projectile leaves from the muzzle, so this distance is later taken off the range
			// to the target. It stays 0.35 when either transform is unset.
			muzzleOffsetFromAimOrigin = Vector3.Distance(aimTransform.transform.position, muzzleTransform.transform.position);
		}
		
		if (weapon != null) {
			weapon.AimingHelper = this;
			if (weapon is WeaponProjectile && (weapon as WeaponProjectile).projectilePrefab != null) {
				ProjectileBase projectile = (weapon as WeaponProjectile).projectilePrefab.GetComponent<ProjectileBase>();
				if (projectile != null) {
					// A prefab gravityScale of 0 makes gravity 0, and the weapon then aims in a
					// straight line.
					projectileGravity = -9.8f * projectile.gravityScale;
				}
			}
		}
		
		if (animController != null && aimAngleParamId != 0) {
			animController.SetFloat(aimAngleParamId, 0);
		}
	}
	
	protected void Update()
	{
		bool shouldUpdate = true;
		// && binds tighter than ||, so each clause stands alone. While paused, the timer, the
		// rotation and the animator are all frozen.
		if (!aimWhileOnFiring && weapon != null && weapon.CurrentState == WeaponBase.WeaponState.CHARGE_UP  ||
			!aimWhileOnFiring && weapon != null && weapon.CurrentState == WeaponBase.WeaponState.FIRING ||
			!aimWhileOnCooldown && weapon != null && weapon.CurrentState == WeaponBase.WeaponState.COOLDOWN)
		{
			shouldUpdate = false;
		}
		
		if (shouldUpdate) {
			// Update the angle each X seconds only
			angleUpdateTimer -= Time.deltaTime;
			if (angleUpdateTimer <= 0.0f) {
				UpdateTargetAim();
				angleUpdateTimer = angleUpdateRate;
			}
			
			// Rotate toward the target position
			if (!Mathf.Approximately(currentAngle, targetAngle)) {
				// Unless rotateWhileTargetOutOfRange is set, the mount holds still while the
				// target is beyond the clamp.
				if (rotateWhileTargetOutOfRange || targetAngle == requiredAngle) {
					currentAngle = Mathf.MoveTowardsAngle(currentAngle, targetAngle, aimRotationSpeed*Time.deltaTime);
					aimTransform.localRotation = Quaternion.AngleAxis(currentAngle, Vector3.right);
					
				}
			}
			
			// Update the animation
			if (animController != null && aimAngleParamId != 0) {
				animController.SetFloat(aimAngleParamId, currentAngle);
			}
		}
	}
	
	protected void UpdateTargetAim()
	{
		if (weapon != null && aimTransform != null && weapon.EntityOwner.CombatTarget != null) {
			Vector3 muzzleLocation = aimTransform.position;	// Give it an extra precision
			Vector3 targetLocation = weapon.EntityOwner.CombatTarget.Center;
			Vector3 direction = targetLocation - muzzleLocation;
			float distanceToTarget = direction.magnitude;
			direction /= distanceToTarget;
			
			// If the target is closer than the muzzle offset, the previous angles are kept.
			distanceToTarget -= muzzleOffsetFromAimOrigin;
			
			if (distanceToTarget > 0.0f)
			{
				// If the projectile have a speed (not an instant trace), correct the direction so it aim to the same direction than the target
				// Use gravity if not null to calculate the trajectory to go otherwise the projectile would fall
				// NOTE: This is quite a bad solution, but then again Unity's particle system isn't really flexible
				if (ProjectileSpeed > 0.0f && !Mathf.Approximately(projectileGravity, 0.0f))
				{
					// Flight time is distance over speed: 20 m at 40 m/s gives 0.5 s.
					direction = MathUtils.CalculateBestVelocityToTarget(muzzleLocation, targetLocation, distanceToTarget/ProjectileSpeed, projectileGravity).normalized;
				}
			
				requiredAngle = Mathf.Clamp(Vector3.Angle(baseAimTransform.forward, direction), 0, 180);
				// Vector3.Angle is unsigned. A direction with an upward component gets a negative
				// angle, matching a negative pitch around the local X axis.
				if (Vector3.Dot(baseAimTransform.up, -direction) < 0) {
					requiredAngle = -requiredAngle;
				}
				
				// The limit is capped at 90 even if aimMaxRotation is set larger.
				targetAngle = Mathf.Clamp(requiredAngle, -Mathf.Min(aimMaxRotation, 90), Mathf.Min(aimMaxRotation, 90));
			}
		} else {
			// With no target, the mount turns back to its rest angle.
			requiredAngle = targetAngle = 0.0f;
		}
	}
	
	// Make sure that we can hit the target that we are actually aiming it
	// We use a bit of tolerance for being late of being off target a bit like
	// 2-3 degrees since it will take many frame and could result in incosistency
	public bool IsAimingAtTarget(float angleThreshold)
	{
		// Update the angle each X seconds only
		if (angleUpdateTimer <= 0.0f) {
			UpdateTargetAim();
			angleUpdateTimer = angleUpdateRate;
		}
		
		// DeltaAngle wraps, so 359 against 1 counts as 2 degrees.
		return Mathf.Abs(Mathf.DeltaAngle(currentAngle, targetAngle)) <= angleThreshold;
	}
}
