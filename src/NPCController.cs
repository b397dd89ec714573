using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;

/// <summary>
/// Base of every bot and boss. Its behaviour tree decides, through the NPCAction and
/// NPCConditional tasks, what the bot does; this class carries it out: movement orders, aiming,
/// combat target, weapons, phases, timers and the death that hands the bot back to its pool.
/// The AI (tree, movement, timers) only runs between EnableAI(true, ...) and EnableAI(false, ...).
/// </summary>
public class NPCController : EntityController
{
	public delegate void OnNPCPhaseChangedHandler(NPCController controller, int previousPhase);
	public delegate void OnNPCDestroyHandler(NPCController controller);

	/// <summary>
	/// IDLE, STOPPED and INACTIVE are the same state: no movement order.
	/// </summary>
	public enum NPCMovementState
	{
		IDLE,
		APPROACH,
		PATROL,
		STOPPED = IDLE,
		INACTIVE = IDLE,
	}

	/// <summary>
	/// OSCILLATE walks the patrol points to the last one and back again.
	/// </summary>
	public enum PatrolPointTraversal
	{
		OSCILLATE,
	}

	public class MoveToPointData
	{
		public Vector3 point;
		public float distanceThreshold = 0.2f;
		public float speedMult = 1.0f;
		public bool facePoint;
		public bool waitForFacing;
		public bool slowDownAtPoint = true;
		public bool snapToPoint;
		public bool stopOnCollision;
	}

	protected class NPCTimer
	{
		public float value;
		public bool running;
		public bool unscaled;
	}

	// Facing within this cosine (about 8 degrees) counts as facing the move point.
	protected const float FacingPointDot = 0.99f;

	public WeaponBase[] weaponSlots = new WeaponBase[0];

	/// <summary>
	/// World units per second of a movement order at a speed multiplier of 1.
	/// </summary>
	public float moveSpeed = 2.0f;

	/// <summary>
	/// A target nearer than aggroRange is seen in any direction; up to visionRange only inside the
	/// peripheral vision cone (cosine of its half-angle).
	/// </summary>
	public float visionRange = 10.0f;
	public float aggroRange = 3.0f;
	public float peripheralVisionDot = 0.0f;

	/// <summary>
	/// With popRotations the NPC turns to a point at once instead of rotating toward it.
	/// </summary>
	public bool popRotations = false;
	public bool limitReactBlendByRotationSpeed = false;

	public string deathAnimatorState = string.Empty;
	public string defaultAnimatorState = string.Empty;
	/// <summary>
	/// Shown only once dead, and left alone when the other renderers are shown or hidden.
	/// </summary>
	public Renderer deathMeshRenderer;
	public AttachedHealthBar attachedHealthBar;

	public bool countsAsBotKill = true;

	[HideInInspector]
	public string lootTableOverride = string.Empty;
	[HideInInspector]
	public PatrolPointTraversal patrolPointTraversal = PatrolPointTraversal.OSCILLATE;

	public OnNPCPhaseChangedHandler onPhaseChanged;
	public OnNPCDestroyHandler onNPCDestroy;

	protected Behavior behaviorTree;
	protected bool isAIEnabled = false;
	protected List<Renderer> childRenderers = new List<Renderer>();
	protected BotSpawnMetaData spawnMetaData;
	protected EntityControllerBase combatTarget;
	protected AnimatorClipInfo[] animInfo;

	protected NPCMovementState movementState = NPCMovementState.IDLE;
	protected MoveToPointData moveData;
	protected float moveToMult = 1.0f;
	protected float patrolWaitTimer = -1.0f;
	protected float patrolNextPointDelay;

	protected NavPoint[] patrolLocations = new NavPoint[0];
	protected int patrolIndex;
	protected int patrolStep = 1;
	protected Vector3 origin;

	protected int currentPhase;
	protected float timeInCurrentPhase;
	protected int damageCounter;
	protected Dictionary<int, NPCTimer> timers = new Dictionary<int, NPCTimer>();

	private BotFactory botFactory;
	private FactoryPoolGroup poolGroup = FactoryPoolGroup.Bots;
	private bool pendingDisable;

	// Bot name -> whether one hit of its weapons takes the player's whole health. Filled as bots
	// are seen in play and emptied when a level is loaded, since the player's character changes.
	private static Dictionary<string, bool> deadlyBotCache = new Dictionary<string, bool>();

	public BotFactory factory
	{
		get
		{
			return botFactory;
		}

		set
		{
			botFactory = value;

			// The pool is remembered, as the factory lets go of the bot as soon as it dies.
			if (botFactory != null)
			{
				poolGroup = botFactory.PoolGroup;
			}
		}
	}

	public NavPoint spawnPoint { get; set; }

	public BotSpawnMetaData SpawnMetaData
	{
		get
		{
			return spawnMetaData;
		}

		set
		{
			spawnMetaData = value;
		}
	}

	public bool IsAIEnabled
	{
		get
		{
			return isAIEnabled;
		}
	}

	public virtual bool IsBoss
	{
		get
		{
			return false;
		}
	}

	public bool IsDeadly
	{
		get
		{
			string botName = BotName;
			bool deadly;
			if (!deadlyBotCache.TryGetValue(botName, out deadly))
			{
				// Not cached until a player is there to compare with.
				if (GameManager.Instance == null || GameManager.Instance.Player == null)
				{
					return false;
				}

				int playerMaxHealth = GameManager.Instance.Player.MaxHealth;
				foreach (WeaponBase weapon in weaponSlots)
				{
					if (weapon != null && weapon.damage != null && weapon.damage.IntValue >= playerMaxHealth)
					{
						deadly = true;
					}
				}
				deadlyBotCache[botName] = deadly;
			}

			return deadly;
		}
	}

	public virtual string DeathAnimatorState
	{
		get
		{
			return deathAnimatorState;
		}
	}

	public virtual int CurrentPhase
	{
		get
		{
			return currentPhase;
		}

		set
		{
			if (currentPhase != value)
			{
				int previousPhase = currentPhase;
				currentPhase = value;
				timeInCurrentPhase = 0;

				if (onPhaseChanged != null)
				{
					onPhaseChanged(this, previousPhase);
				}
			}
		}
	}

	public float TimeInCurrentPhase
	{
		get
		{
			return timeInCurrentPhase;
		}
	}

	public int DamageCounter
	{
		get
		{
			return damageCounter;
		}
	}

	public NPCMovementState MovementState
	{
		get
		{
			return movementState;
		}

		set
		{
			movementState = value;

			// Leaving a movement state drops its order.
			if (movementState != NPCMovementState.APPROACH && movementState != NPCMovementState.PATROL)
			{
				moveData = null;
				patrolWaitTimer = -1.0f;
			}
		}
	}

	/// <summary>
	/// Scales the speed of the running movement order, e.g. to ease out of a dodge.
	/// </summary>
	public float MoveToMult
	{
		get
		{
			return moveToMult;
		}

		set
		{
			moveToMult = value;
		}
	}

	public Vector3 CurrentMoveToPoint
	{
		get
		{
			return moveData != null ? moveData.point : Center;
		}

		set
		{
			if (moveData != null)
			{
				moveData.point = value;
			}
		}
	}

	public CollisionFlags LastCollisionFlags { get; protected set; }

	public bool UpdateReactBlend { get; set; }

	public override bool HasCombatTarget
	{
		get
		{
			return combatTarget != null;
		}
	}

	public override EntityControllerBase CombatTarget
	{
		get
		{
			return combatTarget;
		}

		set
		{
			if (combatTarget == value)
			{
				return;
			}

			EntityControllerBase previousTarget = combatTarget;
			combatTarget = value;

			if (previousTarget != null)
			{
				previousTarget.NotifyUntargeted(this);
			}

			if (combatTarget != null)
			{
				combatTarget.NotifyTargeted(this);
			}

			// Having a target or not decides between the COMBAT and NON_COM postures.
			if (stats != null)
			{
				UpdatePosture();
			}
		}
	}

	public float DistanceToCombatTarget
	{
		get
		{
			return HasCombatTarget ? Vector3.Distance(Center, combatTarget.Center) : float.MaxValue;
		}
	}

	public float ScreenDistanceToCombatTarget
	{
		get
		{
			return HasCombatTarget ? ScreenVectorToCombatTarget.magnitude : float.MaxValue;
		}
	}

	public float HorizontalScreenDistanceToCombatTarget
	{
		get
		{
			return HasCombatTarget ? Mathf.Abs(ScreenVectorToCombatTarget.x) : float.MaxValue;
		}
	}

	public float VerticalScreenDistanceToCombatTarget
	{
		get
		{
			return HasCombatTarget ? Mathf.Abs(ScreenVectorToCombatTarget.y) : float.MaxValue;
		}
	}

	public bool CombatTargetOnLeft
	{
		get
		{
			return HasCombatTarget && ScreenVectorToCombatTarget.x < 0;
		}
	}

	/// <summary>
	/// The target is on the side of the screen the NPC faces.
	/// </summary>
	public bool IsFacingCombatTarget
	{
		get
		{
			return HasCombatTarget && (IsFacingRight != CombatTargetOnLeft);
		}
	}

	public virtual bool IsLookingAtCombatTarget
	{
		get
		{
			return HasCombatTarget && Vector3.Dot((combatTarget.Center - Center).normalized, transform.forward) > peripheralVisionDot;
		}
	}

	public bool IsCombatTargetWithinVision
	{
		get
		{
			return HasCombatTarget && IsWithinVision(combatTarget);
		}
	}

	public bool HasPatrolPoint
	{
		get
		{
			return patrolLocations != null && patrolLocations.Length > 0;
		}
	}

	/// <summary>
	/// Without patrol points this is where the NPC was initialised.
	/// </summary>
	public Vector3 CurrentPatrolPoint
	{
		get
		{
			if (!HasPatrolPoint || patrolLocations[patrolIndex] == null)
			{
				return origin;
			}

			return patrolLocations[patrolIndex].TargetPosition;
		}
	}

	protected Vector2 ScreenVectorToCombatTarget
	{
		get
		{
			return GetScreenMoveDir(combatTarget.Center - Center);
		}
	}

	protected string BotName
	{
		get
		{
			return SceneUtils.RemoveInstanceArtifactsFromName(gameObject.name).ToLower();
		}
	}

	protected float RotationSpeed
	{
		get
		{
			return (stats != null && stats.rotationSpeed != null) ? stats.rotationSpeed.FloatValue : 0;
		}
	}

	public static void ClearDeadlyBotCache()
	{
		deadlyBotCache.Clear();
	}

	/// <summary>
	/// Whether the named bot was found deadly since the last level load; false when not known.
	/// </summary>
	public static bool IsBotDeadly(string botName)
	{
		bool deadly;
		return botName != null && deadlyBotCache.TryGetValue(botName.ToLower(), out deadly) && deadly;
	}

	protected override void Awake()
	{
		base.Awake();

		behaviorTree = GetComponent<Behavior>();
		childRenderers.AddRange(GetComponentsInChildren<Renderer>(true));
	}

	public override void Init()
	{
		if (behaviorTree == null)
		{
			behaviorTree = GetComponent<Behavior>();
		}

		origin = transform.position;

		if (deathMeshRenderer != null)
		{
			deathMeshRenderer.enabled = false;
		}

		// On the first Init the bot's and its weapons' stats come from BotDb by the bot's name
		// (once, so a pooled bot's bufs don't pile up); base.Init then fills health to that max.
		if (!initialized && GetComponent<StatCharacter>() != null)
		{
			BotDatabase.LoadBotData(this);
		}
		base.Init();

		if (GameManager.Instance != null)
		{
			GameManager.Instance.OnGameStateChanged -= OnGameStateChanged;
			GameManager.Instance.OnGameStateChanged += OnGameStateChanged;
		}

		if (attachedHealthBar != null && stats != null)
		{
			// The bar sits where the prefab placed it, so no offset is added.
			attachedHealthBar.Show(stats, 0);
		}
	}

	protected override void ResetRuntime()
	{
		base.ResetRuntime();

		currentPhase = 0;
		timeInCurrentPhase = 0;
		damageCounter = 0;
		timers.Clear();
		moveToMult = 1.0f;
		MovementState = NPCMovementState.IDLE;
		LastCollisionFlags = CollisionFlags.None;
		UpdateReactBlend = true;
		CombatTarget = null;
	}

	/// <summary>
	/// Back to the default animator state, for a pooled bot that is spawned again.
	/// </summary>
	public void RestoreAnimators()
	{
		if (animController != null)
		{
			animController.enabled = true;

			if (!string.IsNullOrEmpty(defaultAnimatorState))
			{
				animController.Play(defaultAnimatorState);
			}
		}
	}

	/// <summary>
	/// The base takes no spawn parameters; subclasses read theirs.
	/// </summary>
	public virtual void ApplySpawnParams(List<BotSpawnParam> spawnParams)
	{
	}

	public void SetPatrolLocations(NavPoint[] locations)
	{
		patrolLocations = locations != null ? locations : new NavPoint[0];
		patrolIndex = 0;
		patrolStep = 1;

		if (HasPatrolPoint && patrolLocations[0] != null)
		{
			patrolLocations[0].AcquireNewTargetPosition();
		}
	}

	#region AI

	/// <summary>
	/// Enabling starts the behaviour tree at once. Disabling waits, unless instantDisable, until
	/// IsReadyToDisable, so a bot is not stopped in the middle of something. The renderers follow
	/// rendererEnabled either way.
	/// </summary>
	public virtual void EnableAI(bool aiEnabled, bool rendererEnabled, bool instantDisable = true)
	{
		SetRenderersEnabled(rendererEnabled);

		if (aiEnabled)
		{
			pendingDisable = false;

			if (!isAIEnabled)
			{
				EnableAI();
			}
		}
		else if (isAIEnabled)
		{
			if (instantDisable || !gameObject.activeInHierarchy || IsReadyToDisable())
			{
				pendingDisable = false;
				DisableAI();
			}
			else if (!pendingDisable)
			{
				pendingDisable = true;
				StartCoroutine(DisableAIWhenReady());
			}
		}
	}

	protected virtual void EnableAI()
	{
		isAIEnabled = true;
		MovementState = NPCMovementState.IDLE;

		if (behaviorTree != null)
		{
			behaviorTree.EnableBehavior();
		}
	}

	protected virtual void DisableAI()
	{
		isAIEnabled = false;

		if (behaviorTree != null)
		{
			behaviorTree.DisableBehavior();
		}

		foreach (WeaponBase weapon in weaponSlots)
		{
			if (weapon != null)
			{
				weapon.StopWeapon();
			}
		}

		MovementState = NPCMovementState.INACTIVE;
		ClearCombatTarget();
	}

	protected virtual bool IsReadyToDisable()
	{
		return true;
	}

	// Enabling the AI again meanwhile calls the disabling off.
	protected IEnumerator DisableAIWhenReady()
	{
		while (pendingDisable && !IsReadyToDisable())
		{
			yield return null;
		}

		if (pendingDisable)
		{
			pendingDisable = false;
			DisableAI();
		}
	}

	protected void SetRenderersEnabled(bool rendererEnabled)
	{
		foreach (Renderer childRenderer in childRenderers)
		{
			if (childRenderer != null && childRenderer != deathMeshRenderer)
			{
				childRenderer.enabled = rendererEnabled;
			}
		}
	}

	/// <summary>
	/// A bot event becomes a float variable of that name on the behaviour tree, which its tasks
	/// read. "[None]" or an empty name is no event.
	/// </summary>
	public void ProcessBotEvent(string eventName, float param)
	{
		if (string.IsNullOrEmpty(eventName) || eventName == "[None]" || behaviorTree == null)
		{
			return;
		}

		behaviorTree.SetVariableValue(eventName, param);
	}

	/// <summary>
	/// Cuts off every weapon; a non-empty animTrigger is set on the animator.
	/// </summary>
	public void Interrupt(string animTrigger)
	{
		foreach (WeaponBase weapon in weaponSlots)
		{
			if (weapon != null)
			{
				weapon.Interrupt(false);
			}
		}

		if (!string.IsNullOrEmpty(animTrigger) && animController != null)
		{
			animController.SetTrigger(animTrigger);
		}
	}

	public new virtual void StopAllCoroutines()
	{
		pendingDisable = false;
		base.StopAllCoroutines();
	}

	protected IEnumerator WaitForAnimatorState(Animator animator, int stateHash, float timeout)
	{
		float timer = 0;
		while (animator != null && animator.GetCurrentAnimatorStateInfo(0).fullPathHash != stateHash && timer < timeout)
		{
			yield return null;
			timer += Time.deltaTime;
		}
	}

	#endregion

	#region Timers and counters

	public void StartTimer(int index, bool reset, bool unscaled)
	{
		NPCTimer timer;
		if (!timers.TryGetValue(index, out timer))
		{
			timer = new NPCTimer();
			timers[index] = timer;
		}

		if (reset)
		{
			timer.value = 0;
		}

		timer.running = true;
		timer.unscaled = unscaled;
	}

	public void StopTimer(int index, bool reset)
	{
		NPCTimer timer;
		if (timers.TryGetValue(index, out timer))
		{
			timer.running = false;

			if (reset)
			{
				timer.value = 0;
			}
		}
	}

	/// <summary>
	/// Seconds counted by the timer; 0 for a timer never started.
	/// </summary>
	public float TimerValue(int index)
	{
		NPCTimer timer;
		return timers.TryGetValue(index, out timer) ? timer.value : 0;
	}

	public void ResetDamageCounter()
	{
		damageCounter = 0;
	}

	protected override void OnHealthChanged(int delta, int newValue, int maxValue)
	{
		// Counts the damage taken since the last ResetDamageCounter.
		if (delta < 0)
		{
			damageCounter -= delta;
		}

		base.OnHealthChanged(delta, newValue, maxValue);
	}

	#endregion

	#region Combat target

	/// <summary>
	/// Picks, among the entities of the teams targetType names, the one seen with the highest
	/// targetPriority, the nearest on a tie. Without one the combat target is cleared.
	/// </summary>
	public bool SelectCombatTarget(StatBase.TargetType targetType, bool requireLineOfSight, bool aggroRequireLineOfSight)
	{
		EntityControllerBase bestTarget = null;
		float bestDistSqr = float.MaxValue;
		int typeMask = (int)targetType;

		if (GameManager.Instance != null)
		{
			foreach (Team otherTeam in System.Enum.GetValues(typeof(Team)))
			{
				bool sameTeam = otherTeam == team;
				if ((sameTeam && (typeMask & StatBase.TargetTypeMask_Friends) == 0) || (!sameTeam && (typeMask & StatBase.TargetTypeMask_Enemies) == 0))
				{
					continue;
				}

				List<EntityControllerBase> members = GameManager.Instance.GetEntitiesOnTeam(otherTeam);
				if (members == null)
				{
					continue;
				}

				foreach (EntityControllerBase candidate in members)
				{
					if (!IsSelectableTarget(candidate, requireLineOfSight, aggroRequireLineOfSight))
					{
						continue;
					}

					float distSqr = (candidate.Center - Center).sqrMagnitude;
					if (bestTarget == null || candidate.targetPriority > bestTarget.targetPriority ||
						(candidate.targetPriority == bestTarget.targetPriority && distSqr < bestDistSqr))
					{
						bestTarget = candidate;
						bestDistSqr = distSqr;
					}
				}
			}
		}

		// The current target stays selectable for ENEMY_TARGET types.
		if (bestTarget == null && (typeMask & StatBase.TargetTypeMask_EnemyTarget) != 0 && IsSelectableTarget(combatTarget, requireLineOfSight, aggroRequireLineOfSight))
		{
			bestTarget = combatTarget;
		}

		CombatTarget = bestTarget;
		return bestTarget != null;
	}

	public void ClearCombatTarget()
	{
		CombatTarget = null;
	}

	protected bool IsSelectableTarget(EntityControllerBase candidate, bool requireLineOfSight, bool aggroRequireLineOfSight)
	{
		if (candidate == null || candidate == this || !candidate.IsValidCombatTarget || !candidate.gameObject.activeInHierarchy)
		{
			return false;
		}

		EntityController entity = candidate as EntityController;
		if (entity != null && entity.IsDead)
		{
			return false;
		}

		if (!IsWithinVision(candidate))
		{
			return false;
		}

		bool withinAggro = (candidate.Center - Center).sqrMagnitude <= aggroRange * aggroRange;
		bool needsLineOfSight = withinAggro ? aggroRequireLineOfSight : requireLineOfSight;

		return !needsLineOfSight || HasLineOfSight(candidate);
	}

	protected bool IsWithinVision(EntityControllerBase target)
	{
		Vector3 toTarget = target.Center - Center;
		float distSqr = toTarget.sqrMagnitude;

		if (distSqr <= aggroRange * aggroRange)
		{
			return true;
		}

		return distSqr <= visionRange * visionRange && Vector3.Dot(toTarget.normalized, transform.forward) >= peripheralVisionDot;
	}

	/// <summary>
	/// Nothing of this NPC's own layers or the target's lies between the two centers.
	/// </summary>
	protected bool HasLineOfSight(EntityControllerBase target)
	{
		Vector3 toTarget = target.Center - Center;
		float distance = toTarget.magnitude;

		if (distance <= 0)
		{
			return true;
		}

		int blockingLayers = ~(LayerMask | target.LayerMask);
		return !Physics.Raycast(Center, toTarget / distance, distance, blockingLayers);
	}

	#endregion

	#region Aiming and facing

	public void RotateTowardCombatTarget(float rotationSpeedMult)
	{
		if (HasCombatTarget)
		{
			RotateTowardPoint(combatTarget.Center, rotationSpeedMult);
		}
	}

	/// <summary>
	/// Turns the NPC toward the point at its rotationSpeed stat (degrees per second) times the
	/// multiplier; a speed of zero turns it at once.
	/// </summary>
	public void RotateTowardPoint(Vector3 point, float rotationSpeedMult)
	{
		Vector3 toPoint = point - Center;
		if (toPoint.sqrMagnitude <= 0)
		{
			return;
		}

		Quaternion targetRotation = Quaternion.LookRotation(toPoint.normalized);
		float speed = RotationSpeed * rotationSpeedMult;

		transform.rotation = speed > 0 ? Quaternion.RotateTowards(transform.rotation, targetRotation, speed * DeltaMovementTime) : targetRotation;
		UpdateFacingDirection(null);
	}

	/// <summary>
	/// aimConeDot is the cosine of the cone's half-angle around the NPC's forward.
	/// </summary>
	public bool IsAimingAtCombatTarget(float aimConeDot)
	{
		return HasCombatTarget && IsAimingAtPoint(combatTarget.Center, aimConeDot);
	}

	public bool IsAimingAtPoint(Vector3 point, float aimConeDot)
	{
		Vector3 toPoint = point - Center;
		if (toPoint.sqrMagnitude <= 0)
		{
			return true;
		}

		return Vector3.Dot(toPoint.normalized, transform.forward) >= aimConeDot;
	}

	/// <summary>
	/// aimFraction is the largest angle off the target allowed, as a fraction of a full turn.
	/// </summary>
	public bool IsReactBlendAimingAtTarget(float aimFraction)
	{
		if (!HasCombatTarget)
		{
			return false;
		}

		return Vector3.Angle(transform.forward, combatTarget.Center - Center) / 360.0f <= aimFraction;
	}

	public void FlipDirection()
	{
		transform.rotation = Quaternion.AngleAxis(180.0f, Vector3.up) * transform.rotation;
		UpdateFacingDirection(null);
	}

	public void FlipTowardsPoint(Vector3 point)
	{
		float screenX = GetScreenMoveDir(point - Center).x;

		if ((screenX > 0 && !IsFacingRight) || (screenX < 0 && IsFacingRight))
		{
			FlipDirection();
		}
	}

	#endregion

	#region Weapons

	protected bool IsValidWeaponSlot(int slot)
	{
		return weaponSlots != null && slot >= 0 && slot < weaponSlots.Length && weaponSlots[slot] != null;
	}

	/// <summary>
	/// Fires at the combat target when it has stats, else wherever the weapon picks.
	/// </summary>
	public void FireWeapon(int slot)
	{
		if (!IsValidWeaponSlot(slot))
		{
			return;
		}

		EntityController target = combatTarget as EntityController;
		weaponSlots[slot].FireWeapon(target != null ? target.Stats : null);
	}

	public void StopWeapon(int slot)
	{
		if (IsValidWeaponSlot(slot))
		{
			weaponSlots[slot].StopWeapon();
		}
	}

	public bool WeaponHasAmmo(int slot)
	{
		return IsValidWeaponSlot(slot) && weaponSlots[slot].HasAmmo;
	}

	public bool IsWeaponReadyToFire(int slot)
	{
		return IsValidWeaponSlot(slot) && weaponSlots[slot].IsReadyToFire;
	}

	/// <summary>
	/// The base has no attack location of its own: it answers its position and false.
	/// </summary>
	public virtual bool SelectAttackLocation(int weaponSlot, out Vector3 attackLocation, List<SharedVariable> behaviorParams = null)
	{
		attackLocation = Center;
		return false;
	}

	// Weapon cooldowns stand still while the game is paused.
	protected void OnGameStateChanged(GameManager.GameState oldState, GameManager.GameState newState)
	{
		foreach (WeaponBase weapon in weaponSlots)
		{
			if (weapon != null)
			{
				weapon.cooldownEnabled = newState != GameManager.GameState.PAUSED;
			}
		}
	}

	#endregion

	#region Movement

	public void MoveToPoint(Vector3 point, float distanceThreshold, float speedMult, bool facePoint, bool slowDownAtPoint, bool snapToPoint, bool stopOnCollision)
	{
		MoveToPointData data = new MoveToPointData();
		data.point = point;
		data.distanceThreshold = distanceThreshold;
		data.speedMult = speedMult;
		data.facePoint = facePoint;
		data.slowDownAtPoint = slowDownAtPoint;
		data.snapToPoint = snapToPoint;
		data.stopOnCollision = stopOnCollision;
		MoveToPoint(data);
	}

	/// <summary>
	/// Starts an APPROACH: each Update moves the NPC toward the point until it is within the
	/// threshold (and, with waitForFacing, faces it), then the state falls back to IDLE.
	/// </summary>
	public void MoveToPoint(MoveToPointData data)
	{
		MovementState = NPCMovementState.APPROACH;
		moveData = data;
	}

	/// <summary>
	/// Moves toward the current patrol point (the origin when there is none and
	/// patrolToOriginOnFailure). On arrival it waits nextPointDelay, steps to the next point and
	/// falls back to IDLE.
	/// </summary>
	public void MoveToPatrolPoint(float distanceThreshold, float speedMult, bool facePoints, bool slowDownAtPoint, float nextPointDelay, bool patrolToOriginOnFailure)
	{
		if (!HasPatrolPoint && !patrolToOriginOnFailure)
		{
			return;
		}

		MoveToPointData data = new MoveToPointData();
		data.point = CurrentPatrolPoint;
		data.distanceThreshold = distanceThreshold;
		data.speedMult = speedMult;
		data.facePoint = facePoints;
		data.slowDownAtPoint = slowDownAtPoint;

		MovementState = NPCMovementState.PATROL;
		moveData = data;
		patrolNextPointDelay = nextPointDelay;
		patrolWaitTimer = -1.0f;
	}

	public bool IsAtPatrolPoint(float threshold)
	{
		return (CurrentPatrolPoint - Center).sqrMagnitude <= threshold * threshold;
	}

	public void Stop()
	{
		MovementState = NPCMovementState.STOPPED;
		ClearVelocity(false);
	}

	/// <summary>
	/// Moves along the facing direction at moveSpeed times speedMult for this frame.
	/// </summary>
	public void MoveForward(float speedMult)
	{
		Vector2 facing = new Vector2(IsFacingRight ? 1.0f : -1.0f, 0);
		LastCollisionFlags = MoveController(GetWorldMove(facing, moveSpeed * speedMult * DeltaMovementTime));
	}

	protected override void Update()
	{
		base.Update();

		foreach (NPCTimer timer in timers.Values)
		{
			if (timer.running)
			{
				timer.value += timer.unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
			}
		}

		if (!isAIEnabled || IsDead)
		{
			return;
		}

		timeInCurrentPhase += Time.deltaTime;

		Vector3 move = UpdateMoveOrder();

		// Velocity (gravity, jumps) and knockback are screen-space, per second.
		move += GetWorldMove(Velocity + KnockbackVelocity, DeltaMovementTime);

		CollisionFlags flags = MoveController(move);
		LastCollisionFlags = flags;

		// Landing ends the fall.
		if ((flags & CollisionFlags.Below) != 0 && Velocity.y < 0)
		{
			Velocity = new Vector2(Velocity.x, 0);
		}

		if (moveData != null && moveData.stopOnCollision && (flags & CollisionFlags.Sides) != 0)
		{
			MovementState = NPCMovementState.STOPPED;
		}
	}

	// This frame's step of the movement order, in world space.
	protected Vector3 UpdateMoveOrder()
	{
		if (moveData == null || (movementState != NPCMovementState.APPROACH && movementState != NPCMovementState.PATROL))
		{
			return Vector3.zero;
		}

		// A patrol that reached its point waits before stepping on.
		if (patrolWaitTimer >= 0)
		{
			patrolWaitTimer -= DeltaMovementTime;
			if (patrolWaitTimer < 0)
			{
				NextPatrolPoint();
				MovementState = NPCMovementState.IDLE;
			}

			return Vector3.zero;
		}

		Vector3 toPoint = moveData.point - Center;
		float distance = toPoint.magnitude;

		if (moveData.facePoint)
		{
			if (popRotations)
			{
				FlipTowardsPoint(moveData.point);
			}
			else
			{
				RotateTowardPoint(moveData.point, 1.0f);
			}
		}

		bool facing = !moveData.facePoint || !moveData.waitForFacing || IsAimingAtPoint(moveData.point, FacingPointDot);

		if (distance <= moveData.distanceThreshold)
		{
			Vector3 snap = moveData.snapToPoint ? toPoint : Vector3.zero;

			if (facing)
			{
				if (movementState == NPCMovementState.PATROL)
				{
					patrolWaitTimer = Mathf.Max(0, patrolNextPointDelay);
				}
				else
				{
					MovementState = NPCMovementState.IDLE;
				}
			}

			return snap;
		}

		float step = moveSpeed * moveData.speedMult * moveToMult * DeltaMovementTime;

		// Slowing down at the point keeps the last step from overshooting it.
		if (moveData.slowDownAtPoint)
		{
			step = Mathf.Min(step, distance);
		}

		return toPoint / distance * step;
	}

	protected void NextPatrolPoint()
	{
		if (!HasPatrolPoint)
		{
			return;
		}

		if (patrolLocations.Length > 1)
		{
			if (patrolIndex + patrolStep < 0 || patrolIndex + patrolStep >= patrolLocations.Length)
			{
				patrolStep = -patrolStep;
			}

			patrolIndex += patrolStep;
		}

		if (patrolLocations[patrolIndex] != null)
		{
			patrolLocations[patrolIndex].AcquireNewTargetPosition();
		}
	}

	#endregion

	#region Death

	protected override void Died()
	{
		base.Died();

		foreach (WeaponBase weapon in weaponSlots)
		{
			if (weapon != null)
			{
				weapon.Interrupt(false);
			}
		}

		EnableAI(false, true, true);
		ClearVelocity(true);

		if (countsAsBotKill)
		{
			RollLoot();
		}

		// The bar belongs to the bot, so it is only switched off; Init shows it again.
		if (attachedHealthBar != null)
		{
			attachedHealthBar.gameObject.SetActive(false);
		}

		if (animController != null && !string.IsNullOrEmpty(DeathAnimatorState))
		{
			animController.Play(DeathAnimatorState);
		}

		if (deathMeshRenderer != null)
		{
			deathMeshRenderer.enabled = true;
		}

		StartCoroutine(DespawnAfterDeath());
	}

	// The loot table of the spawning factory, else the bot's own from the bot meta data.
	protected void RollLoot()
	{
		if (LootManager.Instance == null)
		{
			return;
		}

		string lootTable = lootTableOverride;
		if (string.IsNullOrEmpty(lootTable) && BotDatabase.botMetaData != null)
		{
			lootTable = BotDatabase.botMetaData.GetLootTable(BotName);
		}

		if (!string.IsNullOrEmpty(lootTable))
		{
			int comboCount = (GameManager.Instance != null && GameManager.Instance.Player != null) ? GameManager.Instance.Player.ComboCount : 0;
			LootManager.Instance.RollLoot(lootTable, comboCount);
		}
	}

	// The death state plays out (a frame when it has no length) before the bot goes.
	protected IEnumerator DespawnAfterDeath()
	{
		yield return null;

		float deathTime = animController != null ? animController.GetCurrentAnimatorStateInfo(0).length : 0;
		if (deathTime > 0)
		{
			yield return new WaitForSeconds(deathTime);
		}

		Despawn();
	}

	/// <summary>
	/// Takes the NPC off its factory and hands it back to the spawn pool it came from, which
	/// deactivates it (an NPC of no pool is destroyed).
	/// </summary>
	public void Despawn()
	{
		StopAllCoroutines();
		EnableAI(false, false, true);

		if (factory != null)
		{
			factory.RemoveGameObject(transform, false);
		}

		GameObjectFactory.DespawnGameObject(transform, poolGroup);
	}

	public override void CleanUp()
	{
		base.CleanUp();

		foreach (WeaponBase weapon in weaponSlots)
		{
			if (weapon != null)
			{
				weapon.CleanUp();
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if (GameManager.Instance != null)
		{
			GameManager.Instance.OnGameStateChanged -= OnGameStateChanged;
		}

		if (onNPCDestroy != null)
		{
			onNPCDestroy(this);
		}
	}

	// Editor drawing; subclasses add theirs.
	protected virtual void OnDrawGizmos()
	{
	}

	#endregion
}
