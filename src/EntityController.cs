/*
 * Runs a CharacterController-driven entity whose motion is worked out in 2D screen space and
 * turned into world moves through an optional camera volume controller. Init binds stat values for
 * health, power, gravity and posture counters, and subscribes to their change events, which drive
 * posture updates, animator parameters and death handling. Each Update decays knockback, advances
 * any material flash and adds gravity to Velocity, and LateUpdate applies corrections from
 * registered pushers. Most members need Init to have run, because stats, health and charController
 * stay null until then and several methods use them directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EntityController : EntityControllerBase
{
	/// <summary>
	/// Floor for the velocity component along the screen up direction; with the default -8, Update
	/// never lets a fall exceed 8 units per second along up.
	/// </summary>
	public float gravityTerminalVelocity = -8f;
	public float wallGravityMultiplier = 0.1f;
	public float wallGripDistance = 0.3f;

	/// <summary>
	/// Passed as the percentage argument to the camera volume's centering move.
	/// </summary>
	private const float centeringPercentage = 1f;

	/// <summary>
	/// Serves two roles: the fallback decay rate in DampenKnockback and the angle threshold in
	/// degrees in OnControllerColliderHit.
	/// </summary>
	public const float DefaultKnockbackDampening = 10.0f;

	protected bool initialized = false;

	protected Vector2 velocity = Vector2.zero;
	/// <summary>
	/// Kept apart from Velocity; ApplyKnockback adds to it, DampenKnockback decays it each Update,
	/// and collisions zero single axes.
	/// </summary>
	protected Vector2 knockbackVelocity = Vector2.zero;

	protected CharacterController charController = null;
	protected CameraVolumeController camVolController = null;

	protected StatCharacterJaltaria stats = null;

	public Animator animController;

	[NonSerialized, HideInInspector()]
	public GameObject animControllerParent = null;

	public GameObject mesh;

	protected CharacterPosture targetPosture;
	protected bool facingRight = false;

	/// <summary>
	/// flashTime swings between 0 and flashFadeTime while flashDuration counts down; flashDirection
	/// is +1 while brightening and -1 while fading.
	/// </summary>
	protected float flashDirection = 1.0f;
	protected float flashFadeTime = 0.7f;
	protected Color flashColor = Color.white;

	/// <summary>
	/// Its FloatValue scales Gravity; when it is null or about zero, Update adds no gravity at all.
	/// </summary>
	protected StatBase.StatFloatValue gravityMult = null;

	/// <summary>
	/// True only during the corrective second Move inside MoveController.
	/// </summary>
	protected bool movingOutOfPushers = false;

	protected List<WeaponBase> dynamicWeaponSlots = new List<WeaponBase>();
	/// <summary>
	/// Keyed by instance id, so registering the same pusher twice keeps a single entry.
	/// </summary>
	private Dictionary<int, Pusher> pusherList = new Dictionary<int, Pusher>();

	/// <summary>
	/// Filled through an as cast, so it is null when the health stat is not the transient kind.
	/// </summary>
	protected StatBase.StatIntValueTransient health = null;
	protected StatBase.StatIntValue maxHealth = null;
	protected StatBase.StatIntValueTransient power = null;
	protected StatBase.StatIntValue maxPower = null;

	protected float flashTime = 0;
	protected float flashDuration = 0;

	protected MaterialParamsUpdate materialParamsUpdate;

	private EntityMovementNode controllingMovementNode;

	public OnEntityCollidedHandler onCollided;
	public OnEntityBeforeDiedHandler onBeforeDied;
	public OnEntityDiedHandler onDied;

	public bool Initialized { get { return initialized; } }
	public CounterRotation CounterRotation { get; protected set; }
	public static PrefabSpawnPool FxPool { get { return PrefabSpawnPool.GetSpawnPool("EntityFx"); } }

	//Character physics gravity.
	public virtual float Gravity { get { return -9.8f * (gravityMult == null ? 1.0f : gravityMult.FloatValue); } }

	/// <summary>
	/// False when there is no CharacterController.
	/// </summary>
	public virtual bool IsGrounded
	{
		get
		{
			return charController != null && charController.isGrounded;
		}
	}

	public virtual float GravityMultMod
	{
		get
		{
			return gravityMult == null ? 1.0f : gravityMult.FloatMod;
		}

		set
		{
			if (gravityMult != null)
			{
				gravityMult.FloatMod = value;
			}
		}
	}

	public virtual float GravityMultAdd
	{
		get
		{
			return gravityMult == null ? 0.0f : gravityMult.FloatAdd;
		}

		set
		{
			if (gravityMult != null)
			{
				gravityMult.FloatAdd = value;
			}
		}
	}

	public virtual Vector2 Velocity
	{
		get
		{
			return velocity;
		}

		set
		{
			velocity = value;
		}
	}

	/// <summary>
	/// World-space velocity as reported by the CharacterController, unlike Velocity, which is
	/// screen-space.
	/// </summary>
	public Vector3 Velocity3D
	{
		get
		{
			if (charController != null)
			{
				return charController.velocity;
			}
			else
			{
				return Vector3.zero;
			}
		}
	}

	public Vector2 KnockbackVelocity
	{
		get
		{
			return knockbackVelocity;
		}
	}

	public Vector2 AimVector
	{
		get
		{
			return GetScreenMoveDir(transform.forward);
		}
	}

	/// <summary>
	/// False when there is no health stat, so an entity without stats never counts as dead.
	/// </summary>
	public virtual bool IsDead
	{
		get
		{
			return health != null && health.IntValue <= 0;
		}
	}

	/// <summary>
	/// The getter also needs the renderer's object to be active in the hierarchy; the setter only
	/// toggles the renderer's enabled flag.
	/// </summary>
	public virtual bool IsVisible
	{
		get
		{
			if (CurrentRenderer != null)
			{
				return CurrentRenderer.enabled && CurrentRenderer.gameObject.activeInHierarchy;
			}

			return false;
		}

		set
		{
			if (CurrentRenderer != null)
			{
				CurrentRenderer.enabled = value;
			}
		}
	}

	public CameraVolumeController CameraVolumeController
	{
		get
		{
			return camVolController;
		}
	}

	public CharacterController CharacterController
	{
		get
		{
			return charController;
		}
	}

	public StatCharacterJaltaria Stats
	{
		get
		{
			return stats;
		}
	}

	/// <summary>
	/// Init passes StatLevel - 1 to stats.Init, so this default becomes level index 0.
	/// </summary>
	public virtual int StatLevel
	{
		get
		{
			return 1;
		}
	}

	public CharacterPosture Posture
	{
		get
		{
			return stats.Posture;
		}
	}

	public CharacterPosture TargetPosture
	{
		get
		{
			return targetPosture;
		}

		// Sends the animator parameter only while the object is active and an animator is
		// assigned; otherwise just the field changes.
		protected set
		{
			targetPosture = value;

			if (gameObject.activeInHierarchy && animController != null)
			{
				animController.SetInteger("TargetPosture", (int)targetPosture);
			}
		}
	}

	public virtual Renderer CurrentRenderer
	{
		get
		{
			// Found with GetComponent on every access; null when no mesh is set.
			return mesh != null ? mesh.GetComponent<Renderer>() : null;
		}
	}

	public virtual bool HasCombatTarget
	{
		get
		{
			return false;
		}
	}

	public virtual EntityControllerBase CombatTarget
	{
		get
		{
			return null;
		}

		set
		{

		}
	}

	public virtual bool IsFacingRight
	{
		get
		{
			return facingRight;
		}
	}

	public int Health
	{
		get
		{
			return health == null ? 0 : health.IntValue;
		}

		set
		{
			if (health != null)
			{
				health.SetIntValue(value);
			}
		}
	}

	public int MaxHealth
	{
		get
		{
			// Falls back to 100 when no max health stat is bound.
			return maxHealth == null ? 100 : maxHealth.IntValue;
		}
	}

	public int Power
	{
		get
		{
			return power == null ? 0 : power.IntValue;
		}
	}

	public int MaxPower
	{
		get
		{
			return maxPower == null ? 0 : maxPower.IntValue;
		}
	}

	/// <summary>
	/// Movement time step: the stats' own movement update time when stats exist, otherwise the
	/// frame delta.
	/// </summary>
	public virtual float DeltaMovementTime {
		get {
			if (Stats != null) {
				return Stats.GetMovementUpdateTime();
			}

			return Time.deltaTime;
		}
	}

	public virtual EntityMovementNode ControllingMovementNode {
		get {
			return controllingMovementNode;
		}

		set {
			controllingMovementNode = value;
		}
	}

	public List<WeaponBase> DynamicWeaponSlots {
		get {
			return dynamicWeaponSlots;
		}
	}

	public virtual LevelSegment CurrentSegment {
		get {
			// Searches the parent chain on every access.
			return SceneUtils.GetComponentInParent<LevelSegment>(transform);
		}
	}

	protected virtual void Awake()
	{
		
	}

	protected virtual void Start()
	{

	}

	/// <summary>
	/// The block inside the guard binds references and events only once. The code after it
	/// (breakable hookup, stats.Init, base.Init and ResetRuntime) runs on every call, so calling
	/// Init again re-seeds the stats and runtime state.
	/// </summary>
	public override void Init()
	{
		if (!initialized)
		{
			initialized = true;

			stats = GetComponent<StatCharacterJaltaria>();

			if (stats != null)
			{
				stats.OnPostureChanged += OnPostureChanged;

				gravityMult = stats.GetFloatStatValue(StatCharacter.gravityScaleLabel);

				health = stats.GetIntStatValue(StatCharacter.healthLabel) as StatBase.StatIntValueTransient;
				maxHealth = stats.GetIntStatValue(StatCharacter.maxHealthLabel);

				power = stats.GetIntStatValue(StatCharacter.powerLabel) as StatBase.StatIntValueTransient;
				maxPower = stats.GetIntStatValue(StatCharacter.maxPowerLabel);

				// Assumes a transient health stat was found; its change event is what reaches
				// OnHealthChanged and so the death path.
				health.OnStatChanged += OnHealthChanged;

				stats.stunCounter.OnStatChanged += OnStunChanged;

				// All four posture counters feed OnPostureStatChanged, which recomputes the
				// posture through UpdatePosture.
				stats.blocked.OnStatChanged += OnPostureStatChanged;
				stats.blocking.OnStatChanged += OnPostureStatChanged;
				stats.slammed.OnStatChanged += OnPostureStatChanged;
				stats.weakened.OnStatChanged += OnPostureStatChanged;
			}

			camVolController = GetComponent<CameraVolumeController>();
			charController = GetComponent<CharacterController>();

			if (camVolController != null)
			{
				camVolController.Init();
				camVolController.OnCameraVolumeChanged += OnCameraVolumeChanged;
			}

			if (animController != null)
			{
				CounterRotation = animController.GetComponent<CounterRotation>();

				// preload anim event vfx
				if (animController.runtimeAnimatorController != null )
				{
					PreloadAnimEvents(animController.runtimeAnimatorController.name);
				}
			}

			materialParamsUpdate = GetComponent<MaterialParamsUpdate>();

			// Weapons in the dynamic slots are initialized only once, together with the other
			// bindings.
			foreach (WeaponBase weapon in dynamicWeaponSlots)
			{
				weapon.Init();
			}
		}

		BreakableController breakableController = this.gameObject.GetComponent<BreakableController>();

		if (breakableController != null)
		{
			// Removing before adding keeps exactly one subscription even when Init runs
			// repeatedly.
			health.OnStatChanged -= breakableController.OnHealthChanged;
			health.OnStatChanged += breakableController.OnHealthChanged;

			breakableController.Init(this);
		}

		if (stats != null)
		{
			stats.Init(StatLevel - 1);
		}

		base.Init();

		// Runs last so it sees stats that were just initialized.
		ResetRuntime();
	}

	/// <summary>
	/// Resets stats, sets TargetPosture to the current Posture, clears flash and overlay, and seeds
	/// Velocity with one second of gravity along screen up. Example: with a gravity multiplier of 1
	/// and up mapping to (0,1), Velocity becomes (0,-9.8), and the next Update clamps it to (0,-8).
	/// </summary>
	protected virtual void ResetRuntime()
	{		
		if (stats != null)
		{
			stats.ResetRuntime();

			TargetPosture = Posture;
		}

		if (CurrentRenderer != null)
		{
			StopFlash();
			RemoveOverlay();
		}

		if (materialParamsUpdate)
		{
			materialParamsUpdate.Reset();
		}

		Velocity = GetScreenMoveDir(Vector3.up) * Gravity;
		ClearKnockback();
	}

	/// <summary>
	/// Maps the velocity direction to degrees through -asin(y), mirrored by PI when x is negative.
	/// Example: (1,1) normalizes to y≈0.707, giving -45; (-1,0) gives PI - 0, which is 180; zero
	/// velocity gives 0.
	/// </summary>
	public virtual float Get2dRotationFromDirection()
	{
		Vector2 dir = Velocity;
		dir = dir.normalized;

		float rotation = -Mathf.Asin(dir.y);

		if (Velocity.x < 0)
		{
			rotation = Mathf.PI - rotation;
		}

		return rotation * Mathf.Rad2Deg;
	}

	public virtual void SetAnimationController(RuntimeAnimatorController rac)
	{
		if (animController != null)
		{
			animController.runtimeAnimatorController = rac;

			// preload anim event vfx
			PreloadAnimEvents(animController.runtimeAnimatorController.name);
		}
	}

	public void PreloadAnimEvents(string name)
	{
		if (animController != null)
		{
			AnimEvent animEvent = animController.GetComponent<AnimEvent>();

			if (animEvent != null)
			{
				animEvent.PreloadVfx(name);
			}
		}
	}

	/// <summary>
	/// Flags come only from the main move; the summed pusher correction is applied as a second
	/// Move. With a zero move but a non-zero controller velocity, Move(zero) refreshes the
	/// controller's reported velocity.
	/// </summary>
	public virtual CollisionFlags MoveController(Vector3 moveVec)
	{
		CollisionFlags collisionFlags = CollisionFlags.None;

		if (charController != null && charController.enabled)
		{
			if (moveVec.sqrMagnitude > 0)
			{
				collisionFlags |= charController.Move(moveVec);

				Vector3 backInPushers = MoveOutOfPushers();

				if (backInPushers.sqrMagnitude > 0)
				{
					movingOutOfPushers = true;
					charController.Move(backInPushers);
					movingOutOfPushers = false;
				}
			}
			else if (charController.velocity.sqrMagnitude > 0)
			{
				charController.Move(Vector3.zero);
			}
		}

		return collisionFlags;
	}

	/// <summary>
	/// Order matters: base.Update records the last center and position before this frame's
	/// knockback decay, flash and gravity changes.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		DampenKnockback();

		// Example with fadeTime 0.7: flashTime climbs from 0 to 0.7, flips direction and falls
		// back, scaling flashColor by flashTime/0.7 with alpha forced to 0. Once flashDuration
		// drops below zero, StopFlash clears the color.
		if (flashDuration > 0)
		{
			flashDuration -= Time.deltaTime;
			if (flashDuration < 0) {
				StopFlash();
			}
			else
			{
				flashTime += Time.deltaTime * flashDirection;
				if (flashTime <= 0 || flashTime >= flashFadeTime)
				{
					flashDirection *= -1;
					flashTime = Mathf.Clamp(flashTime, 0, flashFadeTime);
				}

				Color c = (Color) flashColor * (flashTime / flashFadeTime);
				c.a = 0;

				CurrentRenderer.material.SetColor("_FlashColor", c);
			}
		}

		//Update Velocity.
		if (controllingMovementNode == null && gravityMult != null && !Mathf.Approximately(gravityMult.FloatValue, 0))
		{
			// Gravity is skipped entirely while a movement node controls the entity.
			Vector2 upVec = GetScreenMoveDir(Vector3.up);

			//Apply gravity to velocity in up dir.
			float amount = charController != null ? Gravity * DeltaMovementTime : 0;

			// Without a CharacterController the amount is 0, so Velocity does not build up.
			Velocity += (Vector2)upVec * amount;

			// cap gravity velocity in negative Y
			amount = Vector2.Dot(upVec, Velocity);
			// Only the part along up is replaced. Example: up (0,1) and Velocity (3,-10) give an
			// amount of -10; removing it leaves (3,0), and adding the cap gives (3,-8).
			if (amount < gravityTerminalVelocity)
			{
				// remove it
				Velocity -= amount * upVec;
				// add under cap
				Velocity += gravityTerminalVelocity * upVec;
			}
		}

		if (materialParamsUpdate)
		{
			// Re-read each frame so the material updater follows mesh changes; it needs mesh to be
			// set.
			materialParamsUpdate.currentRenderer = mesh.GetComponent<Renderer>();
		}
	}

	/// <summary>
	/// Applies the summed pusher correction once per frame, whether or not MoveController ran.
	/// </summary>
	protected virtual void LateUpdate()
	{
		if (charController != null)
		{
			Vector3 backInPushers = MoveOutOfPushers();

			if (backInPushers != Vector3.zero)
			{
				charController.Move(backInPushers);
			}
		}
	}

	/// <summary>
	/// Cancels knockback on any axis that points into the hit surface. The knockback is turned into
	/// a unit-distance world move, and its horizontal or vertical part is compared with the
	/// reversed surface normal. Example: knockback straight into a wall gives an angle of 0, which
	/// is under the 10 degree threshold, so x is zeroed.
	/// </summary>
	protected virtual void OnControllerColliderHit(ControllerColliderHit hit)
	{
		if (onCollided != null) {
			onCollided(hit);
		}

		//Kill any extra knockback upon colliding/snagging of colliders.

		if (!Mathf.Approximately(knockbackVelocity.sqrMagnitude, 0))
		{
			Vector3 moveVec = GetWorldMove(knockbackVelocity, 1);

			if (!Mathf.Approximately(moveVec.x, 0) || !Mathf.Approximately(moveVec.z, 0))
			{
				Vector3 moveHorizontal = new Vector3(moveVec.x, 0, moveVec.z).normalized;
				float horzDifferenceAngle = Vector3.Angle(moveHorizontal, -hit.normal);

				if (horzDifferenceAngle < DefaultKnockbackDampening)
				{
					knockbackVelocity.x = 0;
				}
			}

			if (!Mathf.Approximately(moveVec.y, 0))
			{
				Vector3 moveVertical = new Vector3(0, moveVec.y, 0).normalized;
				float vertDifferenceAngle = Vector3.Angle(moveVertical, -hit.normal);

				if (vertDifferenceAngle < DefaultKnockbackDampening)
				{
					knockbackVelocity.y = 0;
				}
			}
		}
	}

	/// <summary>
	/// Screen right may point another way in the new volume, so facing is re-evaluated.
	/// </summary>
	protected virtual void OnCameraVolumeChanged(CameraVolume oldCamVol, CameraVolume newCamVol)
	{
		UpdateFacingDirection(null);
	}

	protected virtual void OnPostureStatChanged(int delta, int newValue, int maxValue)
	{
		UpdatePosture();
	}

	/// <summary>
	/// The four counted postures only increment their counters, and the counter events then run
	/// UpdatePosture; each call needs a matching ClearPosture. Any other posture transitions
	/// directly and is not counted.
	/// </summary>
	public void SetPosture(CharacterPosture posture)
	{
		switch (posture)
		{
			case CharacterPosture.BLOCKING:
			{
				stats.blocking.IntAdd += 1;

				break;
			}

			case CharacterPosture.BLOCKED:
			{
				stats.blocked.IntAdd += 1;

				break;
			}

			case CharacterPosture.SLAMMED:
			{
				stats.slammed.IntAdd += 1;

				break;
			}

			case CharacterPosture.WEAKENED:
			{
				stats.weakened.IntAdd += 1;

				break;
			}

			default:
			{
				TransitionToPosture(posture);

				break;
			}
		}
	}

	/// <summary>
	/// Only the counted postures are decremented; other values are ignored.
	/// </summary>
	public void ClearPosture(CharacterPosture posture)
	{
		switch (posture)
		{
			case CharacterPosture.BLOCKING:
			{
				stats.blocking.IntAdd -= 1;

				break;
			}

			case CharacterPosture.BLOCKED:
			{
				stats.blocked.IntAdd -= 1;

				break;
			}

			case CharacterPosture.SLAMMED:
			{
				stats.slammed.IntAdd -= 1;

				break;
			}

			case CharacterPosture.WEAKENED:
			{
				stats.weakened.IntAdd -= 1;

				break;
			}
		}
	}

	/// <summary>
	/// Later checks override earlier ones, giving the priority WEAKENED &gt; SLAMMED &gt; BLOCKED
	/// &gt; BLOCKING. Example: blocking 1 and slammed 1 resolve to SLAMMED. With no counters set,
	/// the result is COMBAT or NON_COM, and a transition happens only when it differs from the
	/// committed Posture.
	/// </summary>
	public void UpdatePosture()
	{
		CharacterPosture newPosture = CharacterPosture.ANY;

		if (stats.blocking.IntValue > 0)
		{
			newPosture = CharacterPosture.BLOCKING;
		}

		if (stats.blocked.IntValue > 0)
		{
			newPosture = CharacterPosture.BLOCKED;
		}

		if (stats.slammed.IntValue > 0)
		{
			newPosture = CharacterPosture.SLAMMED;
		}

		if (stats.weakened.IntValue > 0)
		{
			newPosture = CharacterPosture.WEAKENED;
		}

		if (newPosture == CharacterPosture.ANY)
		{
			if (HasCombatTarget)
			{
				newPosture = CharacterPosture.COMBAT;
			}
			else
			{
				newPosture = CharacterPosture.NON_COM;
			}
		}

		if (newPosture != Posture)
		{
			TransitionToPosture(newPosture);
		}
	}

	/// <summary>
	/// Per-posture flags indexed by the enum value decide whether stats.Posture is committed now;
	/// otherwise only TargetPosture changes until OnPostureTransitionComplete commits it.
	/// </summary>
	public void TransitionToPosture(CharacterPosture newPosture)
	{
		if (stats.postureTransitionImmediate[(int)newPosture])
		{
			stats.Posture = newPosture;
		}

		TargetPosture = newPosture;
	}

	public virtual void OnPostureTransitionComplete()
	{
		stats.Posture = TargetPosture;
	}

	/// <summary>
	/// Brings the target in line with the committed posture and pushes the committed value to the
	/// animator.
	/// </summary>
	protected virtual void OnPostureChanged(StatCharacterJaltaria character, CharacterPosture previousPosture)
	{
		TargetPosture = stats.Posture;

		if (animController != null) {
			animController.SetInteger("Posture", (int)this.Posture);
		}
	}

	/// <summary>
	/// Facing right means forward has a positive dot product with screen right mapped into world
	/// space; only the sign matters, so the 0.1 distance has no effect on the result.
	/// </summary>
	public virtual void UpdateFacingDirection(Transform trans = null)
	{
		if (trans == null)
		{
			trans = transform;
		}

		Vector3 facingRightDir = GetWorldMove(new Vector2(1, 0), 0.1f);

		facingRight = Vector3.Dot(trans.forward, facingRightDir) > 0;

		if (animController != null)
		{
			animController.SetBool("IsFacingRight", IsFacingRight);
		}

		if (CounterRotation != null)
		{
			CounterRotation.UpdateRotation(facingRight);
		}
	}

	/// <summary>
	/// Without a controller, the implicit conversion simply drops z.
	/// </summary>
	public Vector2 GetScreenMoveDir(Vector3 moveDir)
	{
		if (camVolController == null)
		{
			return moveDir;
		}

		return camVolController.GetScreenMoveDir(moveDir);
	}

	/// <summary>
	/// Without a controller, this returns the scaled 2D direction with z of 0.
	/// </summary>
	public Vector3 GetWorldMove(Vector2 moveDir, float moveDist)
	{
		if (camVolController == null)
		{
			return moveDir * moveDist;
		}

		return camVolController.GetWorldMove(moveDir, moveDist);
	}

	public Quaternion GetForwardFacing()
	{
		if (camVolController == null)
		{
			return Quaternion.identity;
		}

		return camVolController.GetForwardFacing(transform.position);
	}

	public Vector3 GetCameraVolumeCenteringMove(Vector3 currentMove)
	{
		if (camVolController == null)
		{
			return Vector3.zero;
		}

		return camVolController.GetCenteringMove(currentMove, centeringPercentage);
	}

	//Clear velocity so other forces don't act on player unless intentional.
	public void ClearVelocity(bool allAxis = false)
	{
		// Keeps the raw y component only when gravity is non-zero; this is the screen-space y, not
		// the part along the volume's up direction.
		if (allAxis || Gravity == 0)
		{
			Velocity = Vector2.zero;
		}
		else
		{
			Velocity = new Vector2(0, Velocity.y);
		}
	}

	/// <summary>
	/// Restarts the cycle from dark; duration is the total length in seconds and fadeTime is each
	/// half-swing.
	/// </summary>
	public virtual void Flash(Color color, float duration, float fadeTime)
	{
		flashDirection = 1;
		flashTime = 0;
		flashFadeTime = fadeTime;

		flashDuration = duration;

		flashColor = color;
	}

	/// <summary>
	/// Needs a renderer; the flash color is set to transparent black.
	/// </summary>
	public virtual void StopFlash()
	{
		CurrentRenderer.material.SetColor("_FlashColor", new Color(0, 0, 0, 0));
		flashDuration = 0;
	}

	public virtual void ApplyOverlay(Texture overlayTexture)
	{
		Renderer meshRenderer = CurrentRenderer;

		// Overlay opacity is fixed at 0.75.
		meshRenderer.material.SetFloat("_OverlayOpacity", 0.75f);
		meshRenderer.material.SetTexture("_Overlay", overlayTexture);
	}

	public virtual void RemoveOverlay()
	{
		CurrentRenderer.material.SetFloat("_OverlayOpacity", 0);
	}

	public virtual void AttachToSocket(Renderer subMesh, Socket socket)
	{
		if (animController != null)
		{
			SceneUtils.AttachToSocket(animController.transform, socket, subMesh.transform);
		}
	}

	/// <summary>
	/// Returns the damage unchanged; overrides may change the amount.
	/// </summary>
	public virtual int HandleSelfAttacked(StatWeapon.DamageTypes damageType, StatWeaponJaltaria.DamageElements damageElement, StatWeaponJaltaria.DamageClasses damageClass, int damage, StatCharacter damageSource)
	{
		// default does nothing
		return damage;
	}

	/// <summary>
	/// With skipResistances, damage comes straight off health; otherwise it goes through the stats'
	/// attack handling.
	/// </summary>
	public virtual void TakeDamage(StatCharacter instigator, StatWeapon.DamageTypes damageType, int damage, bool skipResistances = false)
	{
		if (skipResistances)
		{
			health.SetIntValue(health.IntValue - damage);
		}
		else
		{
			stats.AttackCharacter(instigator, damageType, damage);
		}
	}

	protected virtual void OnStunChanged( int delta, int newValue, int maxValue )
	{
		if(newValue <= 0)
		{
		}
	}

	/// <summary>
	/// At zero or below, and only while active, the onBeforeDied handlers are consulted; Died runs
	/// only when that call returns false.
	/// </summary>
	protected virtual void OnHealthChanged(int delta, int newValue, int maxValue)
	{
		if (newValue <= 0 && gameObject.activeInHierarchy)
		{
			bool interrupt = !GameUtils.CallDynamicDelegateBool(onBeforeDied, this);

			if (interrupt)
			{
				Died();
			}
		}
	}

	public void ResetHealth()
	{
		health.SetIntValue(maxHealth.IntValue);
	}

	public virtual void Enable(bool enabled)
	{

	}

	/// <summary>
	/// Calls nothing else here; the death path relies on the health subscription made in Init.
	/// </summary>
	public virtual void Kill()
	{
		health.SetIntValue(0);
	}

	/// <summary>
	/// Removes the entity from its team, notifies listeners, then interrupts every dynamic weapon.
	/// </summary>
	protected virtual void Died()
	{
		GameManager.Instance.RemoveEntityFromTeam(this);

		if (onDied != null)
		{
			onDied(this);
		}

		foreach (WeaponBase weapon in dynamicWeaponSlots)
		{
			weapon.Interrupt(false);
		}
	}

	public virtual void CleanUp()
	{
		foreach (WeaponBase weapon in dynamicWeaponSlots)
		{
			weapon.CleanUp();
		}

		if (stats != null)
		{
			stats.ResetRuntime();
		}
	}

	public virtual void RegisterPusher(Pusher contact)
	{
		pusherList[contact.GetInstanceID()] = contact;
	}

	public virtual void DeregisterPusher(Pusher contact)
	{
		pusherList.Remove(contact.GetInstanceID());
	}

	/// <summary>
	/// Sums each registered pusher's correction; with no pushers the result is zero.
	/// </summary>
	public virtual Vector3 MoveOutOfPushers()
	{
		Vector3 moveVec = Vector3.zero;
		foreach (var pusher in pusherList.Values)
		{
			moveVec += pusher.MoveOutOfPusher(CharacterController);
		}

		return moveVec;
	}

	/// <summary>
	/// Scales by 1 minus the resistance clamped to 0..1, so full resistance discards the knockback.
	/// The sum is then capped at the larger of the old and new magnitudes. Example: old (5,0) plus
	/// new (0,5) gives (5,5), which is clamped to magnitude 5, about (3.54,3.54).
	/// </summary>
	public void ApplyKnockback(Vector2 amount)
	{
		float knockResist = 0;
		if (stats.knockbackResist != null)
		{
			knockResist = stats.knockbackResist.FloatValue;
		}

		amount *= 1.0f - Mathf.Clamp(knockResist, 0, 1);

		if (amount.sqrMagnitude > 0)
		{
			float oldMagnitude = knockbackVelocity.magnitude;
			float newMagnitude = amount.magnitude;

			float totalMagnitude = Mathf.Max(oldMagnitude, newMagnitude);

			knockbackVelocity += amount;
			knockbackVelocity = Vector3.ClampMagnitude(knockbackVelocity, totalMagnitude);
		}
	}

	/// <summary>
	/// Step = max(sqrt(|v|),1) × dampening × dt. Example: |v| 16, dampening 10 and dt 0.02 give 0.8
	/// per frame; below magnitude 1 the step stays at dampening × dt.
	/// </summary>
	public void DampenKnockback()
	{
		if (knockbackVelocity != Vector2.zero)
		{
			float totalDampening = DefaultKnockbackDampening;

			if (stats.knockbackDampening != null)
			{
				totalDampening = stats.knockbackDampening.FloatValue;
			}

			knockbackVelocity = Vector2.MoveTowards(knockbackVelocity, Vector2.zero, Mathf.Max(Mathf.Sqrt(knockbackVelocity.magnitude), 1) * totalDampening * Time.deltaTime);
		}
	}

	public void ClearKnockback()
	{
		knockbackVelocity = Vector2.zero;
	}

}
