/*
 * Steers the ProjectileBase on this object toward a tracked entity or a fixed point. Setting
 * HomingTarget or TargetPosition restarts the delay and duration timers and retimes the animator.
 * Each Update first checks the explode distance, then counts down the delay, then turns the
 * velocity toward the target for as long as the duration lasts.
 */
using UnityEngine;

[RequireComponent(typeof(ProjectileBase))]
public class HomingProjectileHelper : MonoBehaviour {
	public float turnRate = 30.0f; // In Degrees Per Second
	public float homingDelay = 0.0f; // In Seconds
	public float maxHomingDuration = 10000.0f; // In Seconds
	public float maxHomingAngle = 180.0f;
	public float explodeDistance = 0.0f;

	float homingDelayTimer = 0.0f;
	float maxHomingDurationTimer = 0.0f;
	Vector3 targetPosition;
	EntityControllerBase homingTarget = null;

	ProjectileBase projectile = null;

	public Animator projectileAnimator;
	public string projectileAnimatorState = "";
	public float projectileLoopAnimDuration = 2; // Animation duration in seconds before looping. To disable animation looping, set to 0.

	public EntityControllerBase HomingTarget
	{ 
		get { 
			return homingTarget; 
		} 
		set { 
			homingTarget = value; 
			homingDelayTimer = homingDelay;
			maxHomingDurationTimer = maxHomingDuration;
			UpdateAnimator();
		} 
	}
	
	public Vector3 TargetPosition {
		get { 
			if (homingTarget != null) {
				// A live target overrides the stored point, and the getter writes its Center back
				// into targetPosition.
				targetPosition = homingTarget.Center;
			}
			return targetPosition; 
		} 
		set { 
			targetPosition = value; 
			maxHomingDurationTimer = maxHomingDuration;
			homingDelayTimer = homingDelay;
			UpdateAnimator();
		} 
	}

	public float TimeToTarget {
		get {
			return (Vector3.Distance(transform.position, TargetPosition) / projectile.CurrentSpeed);
		}
	}

	public ProjectileBase Projectile {
		get {
			return projectile;
		}
	}

	public void Awake()
	{
		projectile = GetComponent<ProjectileBase>();
	}

	public void Update()
	{
		// A zero explodeDistance turns this check off. Squared lengths are compared to avoid a
		// square root, and steering still runs later in the same frame.
		if( explodeDistance > 0 ) {	
			float distSq = (TargetPosition - transform.position).sqrMagnitude;
			if( distSq < explodeDistance*explodeDistance ) {
				projectile.Explode();
			}
		}
		if (homingDelayTimer > 0.0f)
		{
			homingDelayTimer -= Time.deltaTime;
		}
		else if (maxHomingDurationTimer > 0.0f)
		{
			maxHomingDurationTimer -= Time.deltaTime;

			if (homingTarget != null) {
				targetPosition = homingTarget.Center;
			}

			if (projectile != null && projectile.CurrentSpeed != 0.0f)
			{
				Vector3 currentVelocity = projectile.Get3dVelocity();
				Vector3 targetDir = (targetPosition - transform.position).normalized;

				// Steering happens only while the target is within maxHomingAngle of the flight
				// direction. At the default of 180 it always applies.
				if( Vector3.Angle(currentVelocity, targetDir) <= maxHomingAngle ) {
					// Each frame turns by at most turnRate × deltaTime degrees, for example 30 ×
					// 0.02 = 0.6. The large magnitude step brings the length to the target
					// direction's 1, so multiplying by CurrentSpeed keeps the speed.
					Vector3 newDir = Vector3.RotateTowards(currentVelocity, targetDir, Mathf.Deg2Rad * turnRate *  Time.deltaTime, 1000.0f);
					projectile.Set3dVelocity(newDir * projectile.CurrentSpeed);
				}
			}
		}
	}

	public void UpdateAnimator()
	{
		if (projectileAnimator != null)
		{
			if (projectileAnimatorState.Length > 0)
			{
				projectileAnimator.Play(projectileAnimatorState);
			}

			if (projectileLoopAnimDuration > 0.0f)
			{
				// Playback speed is set so that a whole number of loops ends on arrival. For
				// example, 5.6 s to target with a 2 s loop gives 2.8, which rounds to 3, so the
				// speed is about 1.07. The Max keeps at least one loop.
				float timeToTarget = TimeToTarget;
				float exactRepeats = timeToTarget / projectileLoopAnimDuration;
				float nextRepeats = Mathf.Max(1, Mathf.Round(exactRepeats));
				float animSpeed = nextRepeats / exactRepeats;
				projectileAnimator.speed = animSpeed;
			}
		}
	}

}
