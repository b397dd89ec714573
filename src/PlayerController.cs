/*
 * Drives the player entity in a Unity scene, turning touch, swipe, gamepad and keyboard input into
 * jetpack dashes, a held-charge super dash and direct movement. Each frame it moves a
 * CharacterController and feeds the animator. Setup has two stages: Init(character) starts the
 * AsyncInit coroutine, which waits while UI windows are open, lets the character load, runs the
 * parameterless Init and then spawns equipment. OnCharacterEquipmentSpawned finally sets
 * okToUpdate, and only then does Update do any work. Touch handlers give the two ability jetpacks
 * first claim on every gesture before falling through to the basic swipe dash or the super charge
 * coroutine. Update also tracks the combo count, wall sliding, health bar display and network
 * movement recording, while GameManager callbacks cancel dashes and restore health.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Signature of the callback Init raises with this controller, both after setup runs and on repeat
/// calls that skip it.
/// </summary>
public delegate void OnPlayerInitialized(PlayerController player);
/// <summary>
/// initial carries Spawn's initialSpawn argument.
/// </summary>
public delegate void OnPlayerSpawn(bool initial);

public delegate void OnHUDVisibilityChanged(bool hudVisible);
/// <summary>
/// tookDamage is true only when OnHealthChanged resets the combo after a negative health delta.
/// </summary>
public delegate void OnComboCountChanged(int newComboCount, bool tookDamage);

public class PlayerController : EntityController
{
	/// <summary>
	/// Added each frame, times -1, 0 or +1, to x velocity while standing on a ledge lip in Update;
	/// e.g. when only the forward probe misses, x velocity grows by 0.05 per frame.
	/// </summary>
	private const float slideAccel = 0.05f;
	private const bool showHealthBarAtFullHealth = true;
	/// <summary>
	/// Resources path of the prefab OnRevive instantiates and parents to the player.
	/// </summary>
	private const string PlayerReviveBufPrefabPath = "PlayerReviveBuf";
	
	protected const float slideMoveMultiplier = .33f;
	
	public OnPlayerInitialized OnPlayerInitialized;
	/// <summary>
	/// Gate for Update and ProcessSwipe: false until OnCharacterEquipmentSpawned sets it, and
	/// ReInitPlayer clears it again while a new character loads.
	/// </summary>
	[HideInInspector]
	public bool okToUpdate;
	public OnEquipmentSpawned OnEquipmentSpawned;
	public OnPlayerSpawn onSpawn;
	public Transform spawnLocation;
	
	public OnHUDVisibilityChanged OnHUDVisibilityChanged;
	/// <summary>
	/// Seconds since the last counted hit; Update zeroes ComboCount once this passes comboTime, and
	/// DamageTarget, BufDamageTarget and ResetComboTimer set it back to 0.
	/// </summary>
	float comboTimer = 0;
	/// <summary>
	/// e.g. hits at 0 s and 5 s keep the combo alive; with no further hit it resets just after 13
	/// s.
	/// </summary>
	public float comboTime = 8.0f;
	public OnComboCountChanged OnComboCountChanged;
	
	/// <summary>
	/// Units per second for WASD movement; Update scales it by the movement update time, so each
	/// held axis adds moveSpeed * predictDelta to the frame's move.
	/// </summary>
	public float moveSpeed = 5.0f;

	/// <summary>
	/// Set in Init from whether any joystick names are reported; when true, Update polls the
	/// Horizontal and Vertical axes and Fire1.
	/// </summary>
	protected bool gamepadEnabled = false;
	/// <summary>
	/// When true, Update reads A/D and W/S; because of else-if, A wins over D and W wins over S.
	/// </summary>
	protected bool wasdEnabled = true;
	protected bool accelerometerEnabled = true;
	
	/// <summary>
	/// Set only by TriggerVictoryMode; while true, Update skips facing updates and jetpack movement
	/// and eases x velocity down to zero.
	/// </summary>
	protected bool victoryModeActive;
	/// <summary>
	/// Captured by TriggerVictoryMode: the x velocity and Center at the moment of victory, plus the
	/// 0..1 progress Update uses to lerp that velocity to zero.
	/// </summary>
	protected float victoryModeInitialXVelocity;
	protected Vector3 victoryModeInitialPosition = Vector3.zero;
	protected float victoryModeSlowDownPerc = 0.0f;
	
	/// <summary>
	/// Normalised direction of the last accepted dash, also used as facing: IsFacingRight tests its
	/// x sign, and ProcessSwipe restores the previous value when the basic jetpack did not fire.
	/// </summary>
	[HideInInspector]
	public Vector3 lastSwipeDirection = new Vector3(1,0,0);
	
	/// <summary>
	/// Set when the sword reports a hit and cleared when a new basic dash fires; drives the
	/// IsAttacking animator bool.
	/// </summary>
	protected bool isAttacking = false;
	/// <summary>
	/// Either 1 or 0, chosen in OnControllerColliderHit on grounded contact and passed to the
	/// LandImpact animator float.
	/// </summary>
	protected float landImpact = 0.0f;
	
	/// <summary>
	/// Screen position where the current single-finger touch began; the super charge direction is
	/// measured from here.
	/// </summary>
	protected Vector2 touchStartPos = Vector2.zero;
	
	protected string attackString = string.Empty;
	/// <summary>
	/// Alternates Left/Right on each damaging sword hit to pick the attack and dash clips; Update
	/// resets it to Left whenever no main jetpack is simulating or either one is in cooldown.
	/// </summary>
	protected AttackState attackState = AttackState.Left;
	
	protected int numLeftAttackAnims = 0;
	protected int numRightAttackAnims = 0;
	protected int curLeftAttackAnim = 0;
	protected int curRightAttackAnim = 0;
	
	/// <summary>
	/// Unscaled seconds the touch has been held, capped at JetPackSuper.chargeTimeMax by
	/// ProcessSuperJetPackInput and zeroed by ClearTouch.
	/// </summary>
	protected float chargeTime;
	/// <summary>
	/// Persists across frames while leaning on a side wall; cleared by a floor or ceiling hit or
	/// when the wall raycast in Update misses.
	/// </summary>
	protected bool pushAgainstWall;
	protected bool wasTouching;
	protected bool isTouching;
	/// <summary>
	/// True while the super jetpack has power during a held charge; it blocks basic swipes and lets
	/// HandleUntouch release the super dash.
	/// </summary>
	protected bool isCharged;
	/// <summary>
	/// Ends the charge loop once a dash fires during the current touch; ClearTouch resets it.
	/// </summary>
	protected bool hasJetpackFired;
	protected AnimatorClipInfo[] animInfo;
	protected bool isTouchingHorizontalSurface = false;
	protected bool isPlayerMeshFacingRight = true;
	
	/// <summary>
	/// Minimum drag length, compared squared, before the charge arrow shows or a release fires the
	/// super dash; e.g. with 50, a drag of (30,40) has length 50 and qualifies.
	/// </summary>
	public float superChargeDeadZone = 50.0f;
	
	/// <summary>
	/// Holds Time.time while the charge is still under chargeTimeMin; the velocity lerp after the
	/// threshold grows with the time elapsed since this value.
	/// </summary>
	protected float startChargeLerpTime;
	/// <summary>
	/// Speed returned this frame by the active jetpack's Simulate; a negative value moves opposite
	/// to lastSwipeDirection.
	/// </summary>
	protected float jetMoveVel;
	/// <summary>
	/// Extra world-space offset added to every MoveController call, even when a movement node
	/// zeroes the rest; the ControllingMovementNode setter resets it.
	/// </summary>
	public Vector3 movementMod = Vector3.zero;
	/// <summary>
	/// Screen-plane velocity added in Update on top of normal motion; AddVelocityMod accumulates
	/// and clamps it, and DoVelocityModFallOff eases it back to zero.
	/// </summary>
	protected Vector2 velocityMod = Vector2.zero;
	protected bool velocityModFallOffActive;
	protected Vector3 lastMovementRequested = Vector3.zero;
	
	public int SelectedTier { get { return currentCharacter != null ? currentCharacter.SelectedTier : 0; } }
	/// <summary>
	/// Tier captured when AsyncInit assigned the character; CheckUpdateCharacter rebuilds when the
	/// selection differs, and -1 means nothing has spawned yet.
	/// </summary>
	protected int spawnedTier = -1;
	
	/// <summary>
	/// Optional component found in Init; when absent, no movement frames are recorded.
	/// </summary>
	protected NetMovement netMoves;
	/// <summary>
	/// Set by a camera volume change and passed as the force flag on the next recorded frame, then
	/// cleared.
	/// </summary>
	protected bool shouldSendPacket;
	
	/// <summary>
	/// Extra renderers the IsVisible setter toggles along with the main one; AttachRenderer refuses
	/// duplicates.
	/// </summary>
	protected List<Renderer> attachedRenderers = new List<Renderer>();
	
	/// <summary>
	/// Each of these five accessors returns null while no character is assigned.
	/// </summary>
	public JetPackBasic JetPackBasic { get { return CurrentCharacter != null ? CurrentCharacter.JetPackBasic : null; } }
	public JetPackSuper JetPackSuper { get { return CurrentCharacter != null ? CurrentCharacter.JetPackSuper : null; } }
	public JetPackWeapon JetPackSword { get { return CurrentCharacter != null ? CurrentCharacter.JetPackSword : null; } }
	public JetPackAbility JetPackAbility1 { get { return CurrentCharacter != null ? CurrentCharacter.JetPackAbility1 : null; } }
	public JetPackAbility JetPackAbility2 { get { return CurrentCharacter != null ? CurrentCharacter.JetPackAbility2 : null; } }
	
	public override int LayerMask { get { return 1 << 8; } }
	
	public int ComboCount
	{
		get; private set;
	}
	
	/// <summary>
	/// Highest ComboCount seen; SetComboCount raises it and nothing here lowers it.
	/// </summary>
	public int MaxComboCount
	{
		get; private set;
	}

	public bool showHealthBar = true;
	public float healthBarWorldOffset = 1.1f;
	/// <summary>
	/// The health bar stays up this long after the last damage; Update caps timeSinceLastDamage one
	/// second past it so the value stops growing.
	/// </summary>
	public float secondsToShowHealthBarAfterDamage = 2.0f;
	/// <summary>
	/// Fraction of MaxHealth at or below which a bar already shown stays up without recent damage;
	/// e.g. 0.25 of 100 keeps it visible at 25 or less.
	/// </summary>
	public float criticalHealthPercent = 0.25f;
	/// <summary>
	/// True from ShowHealthBar's request until HideHealthBar; it stops Update requesting a second
	/// bar while a spawn is pending.
	/// </summary>
	protected bool healthBarRequested;
	protected float timeSinceLastDamage;
	protected bool recentDamage;
	protected AttachedHealthBar attachedHealthBar;

	protected CharacterJaltaria currentCharacter;
	/// <summary>
	/// Swapping characters despawns the old one's equipment and unhooks its equipment callback
	/// before storing the new one; the new character is subscribed later by AsyncInit, not here.
	/// </summary>
	public CharacterJaltaria CurrentCharacter
	{
		get
		{
			return currentCharacter;
		}
		set
		{
			if(currentCharacter != value)
			{
				if(CurrentCharacter != null)
				{
					CurrentCharacter.DespawnEquipped();
					CurrentCharacter.OnEquipmentSpawned -= OnCharacterEquipmentSpawned;
				}
				currentCharacter = value;
			}
		}
	}
	
	public override int StatLevel {
		get {
			return CurrentCharacter != null ? CurrentCharacter.Level : 1; //default to 1
		}
	}
	
	/// <summary>
	/// Raises the transform's y by the collider's world-space vertical half-extent; e.g. position y
	/// 2 with extents.y 1 gives a centre at y 3.
	/// </summary>
	public override Vector3 Center
	{
		get
		{
			Vector3 pos = transform.position;
			return new Vector3(pos.x, transform.position.y + GetComponent<Collider>().bounds.extents.y, pos.z);
		}
	}
	
	/// <summary>
	/// A purely vertical swipe (x of 0) reads as facing left, since only a positive x counts as
	/// right.
	/// </summary>
	public override bool IsFacingRight
	{
		get
		{
			return lastSwipeDirection.x > 0;
		}
	}
		
	public bool IsAttacking
	{
		get
		{
			return isAttacking;
		}
	}
	
	/// <summary>
	/// The setter toggles the main renderer and every non-null attached renderer; the getter is
	/// inherited.
	/// </summary>
	public override bool IsVisible
	{
		set
		{
			if(CurrentRenderer != null)
			{
				CurrentRenderer.enabled = value;
			}
			for(int i = 0; i < attachedRenderers.Count; i++)
			{
				if(attachedRenderers[i] != null)
				{
					attachedRenderers[i].enabled = value;
				}
			}
		}
	}
		
	/// <summary>
	/// Entering or leaving node control sets the IsControlled animator flag, blends to
	/// ControlledIdle and clears movementMod so no offset carries across the change.
	/// </summary>
	public override EntityMovementNode ControllingMovementNode
	{
		get
		{
			return base.ControllingMovementNode;
		}
		set
		{
			base.ControllingMovementNode = value;
			if(animController != null)
			{
				animController.SetBool("IsControlled", ControllingMovementNode != null);
				animController.CrossFade("ControlledIdle", 0.25f);
			}
			movementMod = Vector3.zero;
		}
	}
	
	/// <summary>
	/// Prefers the segment that owns the current camera volume and falls back to the base lookup
	/// when any link in that chain is null.
	/// </summary>
	public override LevelSegment CurrentSegment
	{
		get
		{
			if(CameraVolumeController != null
				&& CameraVolumeController.CurrentCameraVolume != null
				&& CameraVolumeController.CurrentCameraVolume.owningLevelSegment != null)
			{
				return CameraVolumeController.CurrentCameraVolume.owningLevelSegment;
			}
			return base.CurrentSegment;
		}
	}

	/// <summary>
	/// Reports the cached flag: OnControllerColliderHit sets it from the contact slope, and Update
	/// clears it before any non-zero move.
	/// </summary>
	public override bool IsGrounded
	{
		get
		{
			return isGrounded;
		}
	}

	protected bool isGrounded = false;
	protected bool performingSlideMove = false;
	
	/// <summary>
	/// True while either main jetpack is simulating or a controlling node has an active link; both
	/// JetPackBasic and JetPackSuper must be non-null here.
	/// </summary>
	public bool IsDashing
	{
		get
		{
			return JetPackBasic.IsSimulating() || JetPackSuper.IsSimulating() || (ControllingMovementNode != null && ControllingMovementNode.ActiveLink != null);			
		}
	}
	
	/// <summary>
	/// Trigger volume attached to the CENTER socket in Init; its enter and exit events forward
	/// targets to each jetpack.
	/// </summary>
	public VolumeForWeaponBase jetpackVolume;

	/// <summary>
	/// True only while AsyncInit is blocked in its UI wait loop; Init(character) uses it to stop
	/// that waiting run before starting a new one.
	/// </summary>
	protected bool asyncInitWaiting = false;
	/// <summary>
	/// Set when AsyncInit starts and cleared at its final step.
	/// </summary>
	private bool asyncInitActive = false;
	public bool AsyncInitActive
	{
		get
		{
			return asyncInitActive;
		}
	}
	/// <summary>
	/// Set at the end of the parameterless Init; before that, AsyncInit never waits for windows.
	/// </summary>
	protected bool HasDoneFirstInit;
	/// <summary>
	/// When true, AsyncInit skips the window wait and restores the visibility it found after that
	/// point.
	/// </summary>
	protected bool alwaysAllowAsyncInit;
	public bool AlwaysAllowAsyncInit
	{
		get
		{
			return alwaysAllowAsyncInit;
		}
		set
		{
			alwaysAllowAsyncInit = value;
		}
	}
	/// <summary>
	/// Character handed from Init(character) to the coroutine; a later call overwrites it, so the
	/// coroutine reads whichever value was set last once its wait ends.
	/// </summary>
	protected CharacterJaltaria AsyncInitCharTemp;

	/// <summary>
	/// Hooks every SwipeManager gesture event on the same GameObject; without that component the
	/// player gets input only from the gamepad, the keyboard and ForceSwipe.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		
		SwipeManager swipeManager = GetComponent<SwipeManager>();
		if(swipeManager)
		{
			swipeManager.OnSwipe += HandleSwipe;
			swipeManager.OnTouch += HandleTouch;
			swipeManager.OnTouchMove += HandleTouchMove;
			swipeManager.OnUntouch += HandleUntouch;
			swipeManager.OnTouchTwoFinger += HandleTouchTwoFinger;
			swipeManager.OnUntouchTwoFinger += HandleUntouchTwoFinger;
			swipeManager.OnTap += HandleTap;
		}
	}

	/// <summary>
	/// The one-time block is guarded by initialized, which ReInitPlayer clears; with no character
	/// it returns early without raising OnPlayerInitialized, while the joystick check runs on every
	/// call.
	/// </summary>
	public override void Init()
	{
		// Re-evaluated on each call, so a pad connected later is detected on the next Init.
		gamepadEnabled = Input.GetJoystickNames().Length > 0;
		
		if(!initialized)
		{
			if(CurrentCharacter == null)
			{
				return;
			}
			
			base.Init();
			
			// Copies the character's stats at its unlocked tier unless the Stats object opts out.
			if(!Stats.dontCopyStats)
			{
				CurrentCharacter.Meta.CopyStatsTo(Stats, CurrentCharacter.UnlockedTier);
			}
			
			netMoves = GetComponent<NetMovement>();
			
			if(animController != null)
			{
				// SlideBlend -1 is also set when a dash fires; OnControllerColliderHit uses 0,
				// 0.333 and 0.666.
				animController.SetFloat("SlideBlend", -1);
			}
			
			if(jetpackVolume != null)
			{
				jetpackVolume.onTargetEnter += OnJetpackVolumeTargetEnter;
				jetpackVolume.onTargetExit += OnJetpackVolumeTargetExit;
				jetpackVolume.InitTargetList(stats);
				jetpackVolume.SetVolumeActive(true);
				SceneUtils.AttachToSocket(transform, Socket.CENTER, jetpackVolume.transform);
			}
			
			// Starts hidden; OnCharacterEquipmentSpawned or a delayed ShowAfterSpawn reveals the
			// player later.
			IsVisible = false;
			FaceRight();
		}
		
		if(OnPlayerInitialized != null)
		{
			OnPlayerInitialized(this);
		}
		
		HasDoneFirstInit = true;
	}

	/// <summary>
	/// Restarts async setup by coroutine name; only a run still blocked in the wait loop is
	/// stopped, so a run already past it carries on with the character it read.
	/// </summary>
	public void Init(CharacterJaltaria character)
	{
		if(asyncInitWaiting)
		{
			StopCoroutine("AsyncInit");
		}
		AsyncInitCharTemp = character;
		StartCoroutine("AsyncInit");
	}

	/// <summary>
	/// Order matters: the character is assigned and initialised before the parameterless Init,
	/// which returns early without a character, and equipment spawns only after Init so
	/// OnCharacterEquipmentSpawned finds Stats prepared. If initialized is already true, only the
	/// visibility restore runs.
	/// </summary>
	protected IEnumerator AsyncInit()
	{
		asyncInitActive = true;
		asyncInitWaiting = true;
		// After the first init, waits one frame at a time while the player is hidden and a UI
		// window is open, unless AlwaysAllowAsyncInit is set.
		while(!AlwaysAllowAsyncInit && HasDoneFirstInit && !IsVisible && UIStateManager.Instance.IsAnyWindowOpen())
		{
			yield return new WaitForEndOfFrame();
		}
		asyncInitWaiting = false;
		
		CharacterJaltaria character = AsyncInitCharTemp;
		
		bool wasVisible = IsVisible;
		
		if(character == null)
		{
			Debug.LogError("PlayerController attempted to initialize with a null Character!");
			yield break;
		}

		if(!initialized)
		{
			CurrentCharacter = character;
			
			spawnedTier = CurrentCharacter.SelectedTier;
			
			yield return StartCoroutine(CurrentCharacter.AsyncInit(this));
			
			// Removing before adding leaves exactly one handler even if this path runs again for
			// the same character; the GameManager subscriptions below use the same pattern.
			CurrentCharacter.OnEquipmentSpawned -= OnCharacterEquipmentSpawned;
			CurrentCharacter.OnEquipmentSpawned += OnCharacterEquipmentSpawned;
			// Stops coroutines running on the character component; the init coroutine above was
			// started on this controller, so it is unaffected.
			CurrentCharacter.StopAllCoroutines();
			
			if(GameManager.Instance != null)
			{
				GameManager.Instance.OnCountdownStarted -= OnCountdownStarted;
				GameManager.Instance.OnCountdownStarted += OnCountdownStarted;
				
				GameManager.Instance.OnGameStateChanged -= OnGameStateChanged;
				GameManager.Instance.OnGameStateChanged += OnGameStateChanged;
			}
			
			Init();
			
			yield return StartCoroutine(CurrentCharacter.SpawnEquipped());
		}
		
		// wasVisible was sampled after the wait, so in this mode any visibility change made by
		// Init and equipment spawning is undone.
		if(AlwaysAllowAsyncInit)
		{
			IsVisible = wasVisible;
		}
		
		asyncInitActive = false;
	}

	/// <summary>
	/// Runs once the character finishes spawning equipment: links every jetpack to the sword as its
	/// weapon, subscribes to hit events for combo counting, enables Update, snaps the player onto
	/// the ground below and, unless a menu or window is open, shows the player with a respawn
	/// animation.
	/// </summary>
	private void OnCharacterEquipmentSpawned()
	{
		if(JetPackBasic != null)
		{
			JetPackBasic.EquippedWeapon = JetPackSword;
		}
		if(JetPackSuper != null)
		{
			JetPackSuper.EquippedWeapon = JetPackSword;
		}
		if(JetPackAbility1 != null)
		{
			JetPackAbility1.EquippedWeapon = JetPackSword;
		}
		if(JetPackAbility2 != null)
		{
			JetPackAbility2.EquippedWeapon = JetPackSword;
		}
		if(JetPackSword != null)
		{
			JetPackSword.OnWeaponDamagedTarget -= DamageTarget;
			JetPackSword.OnWeaponDamagedTarget += DamageTarget;
		}
		
		// The buf event is static, so the same remove-then-add keeps one subscription per
		// controller.
		BufDamageJaltaria.OnBufDamagedCharacter -= BufDamageTarget;
		BufDamageJaltaria.OnBufDamagedCharacter += BufDamageTarget;
		
		okToUpdate = true;
		
		if(Stats != null)
		{
			Stats.ResetRuntime();
		}
		
		RaycastHit hit;
		
		if(CharacterController != null)
		{
			// The direction's length does not limit the cast; this Physics.Raycast overload has
			// infinite range.
			Ray ray = new Ray(transform.position, -Vector3.up * CharacterController.height * 2);
			if(Physics.Raycast(ray, out hit))
			{
				// Places the controller just above the hit: e.g. height 2, center.y 1 and a hit at
				// y 0 give y 0.1, putting the capsule bottom 0.1 above the ground.
				transform.position = new Vector3(
					hit.point.x,
					hit.point.y + CharacterController.height * 0.55f - CharacterController.center.y,
					hit.point.z);		
			}
		}
		
		if(animController != null)
		{
			// Without a GameManager, or once the state is COUNTDOWN or later in enum order,
			// visibility is decided here; earlier states leave it to the countdown callback.
			if(GameManager.Instance != null == false
				|| GameManager.Instance.CurrentGameState >= GameManager.GameState.COUNTDOWN)
			{
				//don't show if we should be in the menu
				bool bVisible = (MenuManager.Instance == null || MenuManager.Instance.CurrentMenu == null) && (MenuUIBase.openMenuStack == null || MenuUIBase.openMenuStack.Count <= 0);
				
				if(UIStateManager.Instance != null && UIStateManager.Instance.IsAnyWindowOpen())
				{
					bVisible = false;
				}
				
				IsVisible = bVisible;
				if(bVisible)
				{
					// After 1 s, ShowAfterSpawn reveals the player again unless dead.
					Invoke("ShowAfterSpawn", 1.0f);
					animController.Play("Respawn");
				}
			}
		}
		
		if(GameManager.Instance != null)
		{
			GameManager.Instance.OnPlayerEquipmentSpawned();
		}
		
		if(OnEquipmentSpawned != null)
		{
			OnEquipmentSpawned();
		}
	}
	
	/// <summary>
	/// Plays the spawn intro and camera animation only on the first life, when ReviveCount is 0.
	/// </summary>
	private void OnCountdownStarted(float countdownTime)
	{
		if(GameManager.Instance.ReviveCount == 0)
		{
			Invoke("ShowAfterSpawn", 1.0f);
			animController.Play("Spawn");			
			(CameraVolumeController as CameraController).PlayCameraAnim("Base.Intro", 0.05f, 0.5f);
		}
	}

	/// <summary>
	/// Game over, mission complete or revive stops both main dashes and drops any held touch so
	/// nothing fires into the new state.
	/// </summary>
	private void OnGameStateChanged(GameManager.GameState oldState, GameManager.GameState newState)
	{
		if(newState == GameManager.GameState.GAME_OVER
			|| newState == GameManager.GameState.MISSION_COMPLETE
			|| newState == GameManager.GameState.REVIVE)
		{
			JetPackBasic.Interrupt(false);
			CancelSuperJetpack();
			ClearTouch();
		}
		if(oldState == GameManager.GameState.COUNTDOWN
			&& newState == GameManager.GameState.RUNNING)
		{
			//we aren't readdy to start recording from this point until we know we aren't reviving
			if(GameManager.Instance.ReviveCount == 0)
			{
				//start after we can track our grounded state
				if(netMoves != null)
				{
					netMoves.RecordStart(this, NetMovement.MovementState.FALLING);
				}
			}
			else
			{
				// On a revive run, re-enables the controller that OnRevive disabled while
				// repositioning.
				CharacterController.enabled = true;
			}
		}
		else if(newState == GameManager.GameState.MISSION_COMPLETE && !IsDead)
		{
			// Finishing the mission alive refills health and adds one to unhittable.
			health.SetIntValue(maxHealth.IntValue);
			Stats.unhittable.IntAdd = 1;
		}
	}
	
	/// <summary>
	/// The static buf event fires for every buf; only damage dealt by this player's own Stats
	/// counts toward the combo.
	/// </summary>
	private void BufDamageTarget(StatCharacter bufOwner, BufDamageJaltaria buf, StatCharacter characterHit, int amount, Component damageSource)
	{
		if(amount > 0 && bufOwner == Stats)
		{
			SetComboCount(ComboCount + 1);
			comboTimer = 0;
		}
	}

	/// <summary>
	/// A zero-damage hit still marks isAttacking but leaves the animation side and combo alone;
	/// each damaging hit plays the current side's attack clip from time 0, flips the side and
	/// increments the combo.
	/// </summary>
	private void DamageTarget (StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount, Component damageSource)
	{
		isAttacking = true;
		if(amount > 0)
		{
			if(attackState == AttackState.Left)
			{
				if(animController != null)
				{
					animController.Play("Attack Left 0", 0 , 0);
				}
				attackState = AttackState.Right;
			}
			else if(attackState == AttackState.Right)
			{
				if(animController != null)
				{
					animController.Play("Attack Right 0", 0 , 0);
				}
				attackState = AttackState.Left;
			}
			
			SetComboCount(ComboCount + 1);
			comboTimer = 0;
		}
	}
	
	/// <summary>
	/// DashBlend is the angle between straight down and the swipe, divided by 180: down gives 0,
	/// horizontal 0.5 and up 1.
	/// </summary>
	public void CalculateAngles ()
	{
		float angle = Vector3.Angle(new Vector3(0,-1,0), lastSwipeDirection);
		
		animController.SetFloat("DashBlend", (angle/180));
	}
	
	/// <summary>
	/// Moves to spawnLocation if set, snaps to the ground with the same ray used after equipment
	/// spawns, aligns the visual root with the transform, stops motion, clears and refreshes the
	/// camera volume and resets runtime stats before notifying onSpawn.
	/// </summary>
	public void Spawn(bool initialSpawn, bool playRespawnAnim)
	{	
		if(spawnLocation != null)
		{
			transform.position = spawnLocation.position;
		}
		
		RaycastHit hit;
		
		Ray ray = new Ray(transform.position, -Vector3.up * CharacterController.height * 2);
		
		if(Physics.Raycast(ray, out hit))
		{
			transform.position = new Vector3(
				hit.point.x,
				hit.point.y + CharacterController.height * 0.55f - CharacterController.center.y,
				hit.point.z);				
		}
		
		(animControllerParent != null ? animControllerParent.transform : animController.transform).localRotation = transform.rotation;
						
		Velocity = Vector2.zero;
		
		CameraController camCont = (CameraController)CameraVolumeController;
		camCont.CurrentCameraVolume = null;
		camCont.UpdateCameraVolume();
		
		Stats.ResetRuntime();
		
		if(playRespawnAnim && animController != null)
		{
			Invoke("ShowAfterSpawn", 1.0f);
			animController.Play("Respawn");
		}
		
		if(onSpawn != null)
		{
			onSpawn(initialSpawn);
		}
	}
	
	public override void OnPostureTransitionComplete ()
	{
		base.OnPostureTransitionComplete();
	}

	protected override void OnPostureChanged (StatCharacterJaltaria character, CharacterPosture previousPosture)
	{
		base.OnPostureChanged(character, previousPosture);
		
		if(Posture == CharacterPosture.STUNNED)
		{
			ClearVelocity(false);
		}	
	}
	
	/// <summary>
	/// Stun reaching 0 returns to NON_COM; any positive stun value clears velocity, aborts both
	/// main dashes and any held touch, then enters STUNNED.
	/// </summary>
	protected override void OnStunChanged (int delta, int newValue, int maxValue)
	{
		base.OnStunChanged(delta, newValue, maxValue);
		
		if(newValue <= 0)
		{
			TransitionToPosture(CharacterPosture.NON_COM);
		}
		else
		{		
			ClearVelocity(true);

			JetPackBasic.Interrupt(false);
			CancelSuperJetpack();
			
			ClearTouch();
			
			TransitionToPosture(CharacterPosture.STUNNED);
		}
	}
	
	protected override void OnCameraVolumeChanged (CameraVolume oldCamVol, CameraVolume newCamVol)
	{
		shouldSendPacket = true;
		base.OnCameraVolumeChanged (oldCamVol, newCamVol);
	}
	
	/// <summary>
	/// Classifies the frame for network recording in priority order: basic jetpack, super jetpack,
	/// wall slide, falling. For a jetpack, vel is the swipe direction, and a negative Simulate
	/// result marks a deflection with vel scaled by the negated deflection speed; otherwise vel is
	/// Velocity. timeInState is written only for jetpack states.
	/// </summary>
	public NetMovement.MovementState GetMovementState(ref float timeInState, ref Vector3 vel)
	{
		if (JetPackBasic.IsSimulating ()) {
			timeInState = JetPackBasic.TimeIntoSimulation;
			vel = lastSwipeDirection;
			if(JetPackBasic.Simulate() < 0)
			{
				vel *= -JetPackBasic.MoveDeflectionVelocity;
				return NetMovement.MovementState.JETPACK_DEFLECTED;
			}
			return NetMovement.MovementState.JETPACK;
		}
		else if (JetPackSuper.IsSimulating ()) {
			timeInState = JetPackSuper.TimeIntoSimulation;
			vel = lastSwipeDirection;
			if(JetPackSuper.Simulate() < 0)
			{
				vel *= -JetPackSuper.MoveDeflectionVelocity;
				return NetMovement.MovementState.SUPERJETPACK_DEFLECTED;
			}
			return NetMovement.MovementState.SUPERJETPACK;			
		} else {
			vel = Velocity;
			if(pushAgainstWall)
			{
				return NetMovement.MovementState.WALL_SLIDING;
			}
			return NetMovement.MovementState.FALLING;
		}
	}
	
	/// <summary>
	/// Per-frame order: facing, attack-state reset, victory slowdown, dash or drift movement,
	/// knockback and velocityMod, gamepad and WASD input, then one MoveController call whose
	/// collision flags adjust velocity, grounding and wall sliding; the animator, combo timeout,
	/// network recording and health bar come last. A dead or not-ready player only gets its
	/// animator speed reset.
	/// </summary>
	protected override void Update ()
	{
		// Per-frame contact flag for recording, set by ceiling or side hits, unlike the persistent
		// pushAgainstWall.
		bool pushingAgainstWall = false;
		
		base.Update ();
	
		if(!okToUpdate || health.IntValue <= 0)
		{
			if(animController != null)
			{
				animController.speed = 1;
			}
			return;
		}
		
		// A zero x keeps the previous yaw, so vertical swipes do not turn the model.
		if(!victoryModeActive && !Mathf.Approximately(lastSwipeDirection.x, 0.0f))
		{
			Vector2 facingDirection = new Vector2(lastSwipeDirection.x, 0.0f);
			Transform animTransform = (animControllerParent != null ? animControllerParent.transform : animController.transform);
			animTransform.rotation = Quaternion.LookRotation(GetWorldMove(facingDirection, 1.0f));
		}

		if(JetPackBasic != null && JetPackSuper != null)
		{
			if(JetPackBasic.CurrentState == WeaponBase.WeaponState.COOLDOWN
				|| JetPackSuper.CurrentState == WeaponBase.WeaponState.COOLDOWN)
			{
				attackState = AttackState.Left;
			}
		}

		Vector3 movement = Vector3.zero;
		// Frame time from Stats, used to turn every velocity into a distance for this frame.
		float predictDelta = Stats.GetMovementUpdateTime();
		
		if(victoryModeActive && victoryModeSlowDownPerc < 1.0f)
		{
			// Progress advances one unit per unscaled second or jumps to the distance covered
			// divided by 3.5, whichever is further; e.g. after 0.2 s having moved 1.4 units,
			// progress is 0.4 and x velocity is 60% of its start.
			victoryModeSlowDownPerc = Mathf.MoveTowards(victoryModeSlowDownPerc, 1.0f, Time.unscaledDeltaTime * 1.0f);
			float distanceSlowDownPerc = Mathf.Clamp(Vector3.Distance(victoryModeInitialPosition, Center) / 3.5f, 0.0f, 1.0f);
			if(distanceSlowDownPerc > victoryModeSlowDownPerc)
			{
				victoryModeSlowDownPerc = distanceSlowDownPerc;
			}
			Velocity = new Vector2(Mathf.Lerp(victoryModeInitialXVelocity, 0.0f, victoryModeSlowDownPerc), Velocity.y);
			FaceRight();
		}
		
		//clamp swiping, always move with the playfield
		if(!victoryModeActive && JetPackBasic != null && JetPackBasic.IsSimulating())
		{
			// Velocity is overwritten on every dashing frame, so the drift branch starts from the
			// last dash speed once simulation stops.
			jetMoveVel = JetPackBasic.Simulate();
			movement += GetWorldMove(lastSwipeDirection, jetMoveVel * predictDelta);
			
			Velocity = lastSwipeDirection * jetMoveVel;
		}
		else if(!victoryModeActive && JetPackSuper != null && JetPackSuper.IsSimulating())
		{			
			if(JetPackSuper.CurrentState == WeaponBase.WeaponState.CHARGE_UP)
			{
				//we are slowing down for super, allow normal side to side movement
				Vector2 flatVelocity = Velocity;
				if(flatVelocity.magnitude > 0)
				{
					movement += GetWorldMove(Velocity, predictDelta);
				}
			}
			else
			{
				jetMoveVel = JetPackSuper.Simulate();
				movement += GetWorldMove(lastSwipeDirection, jetMoveVel * predictDelta);					

				Velocity = lastSwipeDirection * jetMoveVel;
			}
		}
		else
		{
			// Outside a dash the side resets, so a dash started from rest picks the Dash 0 clip.
			attackState = AttackState.Left;
			//normal movement, keep drifting 2d
			Vector2 flatVelocity = Velocity;
			if(flatVelocity.magnitude > 0)
			{
				movement += GetWorldMove(Velocity, predictDelta);
			}
		}

		// Knockback and velocityMod are added on top of whichever branch ran and skipped when
		// effectively zero.
		Vector2 knockback = KnockbackVelocity;
		if(!Mathf.Approximately(knockback.sqrMagnitude, 0.0f))
		{
			movement += GetWorldMove(KnockbackVelocity, predictDelta);
		}
		if(!Mathf.Approximately(velocityMod.sqrMagnitude, 0.0f))
		{
			movement += GetWorldMove(velocityMod, predictDelta);
		}
		
		if(gamepadEnabled)
		{
			// The stick maps to a virtual screen point 100 units from the centre in its direction,
			// so Fire1 replays the touch flow: press starts a touch at the centre, hold drags and
			// release lifts.
			Vector2 inputDirection = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
			float inputAmount = inputDirection.magnitude;
			inputDirection /= inputAmount;
			inputAmount = Mathf.Clamp01(inputAmount);
			
			//handle radial menu as long as we have an attachment on the equip menu
			UpdateControllerInput(inputDirection, inputAmount);
			
			Vector2 screenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
			Vector2 controllerScreenPos = screenCenter + inputDirection * 100;
			
			if(Input.GetButtonDown("Fire1"))
			{
				HandleTouch(screenCenter, 0);
			}
			else if(Input.GetButtonUp("Fire1"))
			{
				// Releasing with the stick past 0.25 first fires a basic swipe along it, bypassing
				// the single-touch requirement.
				if(inputAmount > 0.25f)
				{
					ProcessSwipe(inputDirection, 0, true);
				}
				HandleUntouch(controllerScreenPos, 0);
			}
			else if(Input.GetButton("Fire1"))
			{
				HandleTouchMove(controllerScreenPos, 0);
			}
		}
		
		if(wasdEnabled)
		{
			Vector2 wasdMove = Vector2.zero;
			if(Input.GetKey(KeyCode.A))
			{
				wasdMove.x -= moveSpeed * predictDelta;
			}
			else if(Input.GetKey(KeyCode.D))
			{
				wasdMove.x += moveSpeed * predictDelta;
			}
			
			if(Input.GetKey(KeyCode.W))
			{
				wasdMove.y += moveSpeed * predictDelta;
			}
			else if(Input.GetKey(KeyCode.S))
			{
				wasdMove.y -= moveSpeed * predictDelta;
			}
			
			if(wasdMove.x != 0.0f || wasdMove.y != 0.0f)
			{
				// Already a distance, so it is scaled by 1; e.g. moveSpeed 5 with a 0.02 s step
				// gives 0.1 units per held axis.
				movement += GetWorldMove(wasdMove, 1);
			}
		}

		if(charController != null)
		{
			// The camera volume centering correction is based on the frame's requested move,
			// before node control can zero it.
			movement += GetCameraVolumeCenteringMove(movement);
			
			if(ControllingMovementNode != null)
			{
				// A controlling node owns position, so only movementMod still applies.
				movement = Vector3.zero;
			}
			
			lastMovementRequested = movement + movementMod;
			if(lastMovementRequested.sqrMagnitude > 0)
			{
				// Any real move clears grounding; a walkable contact reported during the move sets
				// it again.
				isGrounded = false;
			}
			
			int flags = (int)MoveController(lastMovementRequested);
			
			isTouchingHorizontalSurface = IsGrounded;

			// A floor contact only counts while moving down.
			if((flags & (int)CollisionFlags.Below) != 0 && movement.y < 0)
			{
				if(!IsDashing)
				{
					if(IsGrounded)
					{
						Ray ray = new Ray();
						ray.origin = transform.position;
						ray.direction = Vector3.down;
						
						// Edge probe: no ground within 0.5 below the centre means standing on a
						// lip; probes one radius along +z and -z add +1 and -1 when they also
						// miss, so the drift goes toward the open side.
						if(!Physics.Raycast(ray, 0.5f))
						{
							float slideAmount = 0;
							
							ray.origin += Vector3.forward * charController.radius;
							if(!Physics.Raycast(ray, 0.5f))
							{
								slideAmount++;
							}

							ray.origin += 2 * Vector3.back * charController.radius;
							if(!Physics.Raycast(ray, 0.5f))
							{
								slideAmount--;
							}
							
							Velocity += new Vector2(slideAmount * slideAccel, 0);
						}
						else if(!victoryModeActive)
						{
							Velocity = Vector3.zero;
						}
					}
					else
					{
						// A floor hit without a walkable slope keeps vertical speed but drops
						// horizontal drift.
						Velocity = new Vector2(0, Velocity.y);
					}
				}
				isTouchingHorizontalSurface = true;
				pushAgainstWall = false;
			}
			else if((flags & (int)CollisionFlags.Above) != 0 && movement.y > 0)
			{
				if(!IsDashing)
				{
					// A ceiling hit removes only the velocity component along screen-projected up,
					// keeping sideways motion.
					Vector2 screenProjUp = GetScreenMoveDir(Vector3.up);
				
					float upVelocity = Vector2.Dot(screenProjUp, Velocity);
					Velocity -= upVelocity * screenProjUp;
				}
				isTouchingHorizontalSurface = true;
				pushAgainstWall = false;
				pushingAgainstWall = true;
			}
			else if((flags & (int)CollisionFlags.Sides) != 0)
			{					
				// A side contact stops horizontal drift and starts wall sliding.
				if(!IsDashing)
				{
					Velocity = new Vector2(0, Velocity.y);
				}
				pushAgainstWall = true;
				pushingAgainstWall = true;
				
				UpdateFacingDirection(animControllerParent != null ?
					                      animControllerParent.transform : animController.transform);
			}
			
			if(pushAgainstWall)
			{
				Vector2 flatDirection;
				// The wall check casts from mid-height toward the facing side for one radius plus
				// wallGripDistance against layers 15 and 12; a miss ends the slide and stops
				// horizontal drift.
				if(facingRight) {
					flatDirection = Vector2.right;
				} else {
					flatDirection = -Vector2.right;
				}
				
				Vector3 wallRayDir = GetWorldMove(flatDirection, 1.0f);
				float wallRayDistance = CharacterController.radius + wallGripDistance;
				if(!Physics.Raycast(transform.position + Vector3.up * 0.5f * CharacterController.height, wallRayDir, wallRayDistance, 1 << 15 | 1 << 12))
				{
					pushAgainstWall = false;
					Velocity = new Vector2(0, Velocity.y);
				}
				
				//add gravity for when we are against the wall
				if(pushAgainstWall && !JetPackBasic.IsSimulating() && !JetPackSuper.IsSimulating())
				{
					// When the up component is below the wall limit it is replaced by exactly that
					// limit; e.g. with a limit of -2, an up component of -8 becomes -2 while -1 is
					// left alone.
					Vector2 screenProjUp = GetScreenMoveDir(Vector3.up);
					float desiredFallAmount = Vector2.Dot(screenProjUp, Velocity);
					if(desiredFallAmount < gravityTerminalVelocity * wallGravityMultiplier)
					{
						Velocity -= desiredFallAmount * screenProjUp;
						Velocity += gravityTerminalVelocity * wallGravityMultiplier * screenProjUp;
					}
					
					// While sliding, x velocity is set to 1 toward the facing side.
					if(facingRight) {
						Velocity = new Vector2(1.0f, Velocity.y);
					} else {
						Velocity = new Vector2(-1.0f, Velocity.y);
					}
				}
			}
		}
					
		if(animController)
		{
			bool wasDashing = IsDashing;
			animController.SetBool ("IsDashing", IsDashing);
			animController.SetBool ("IsAttacking", IsAttacking);
			animController.SetBool ("HasLanded", IsGrounded);
			animController.SetFloat("LandImpact", landImpact);
			animController.SetFloat("VelocityY", movement.y);
			animController.SetBool ("IsCharged", isCharged);
			animController.SetBool ("TouchingWall", pushAgainstWall && !wasDashing);
			animController.SetBool ("TouchingVerticalHorizontalSurface", isTouchingHorizontalSurface);
			// Animation speeds up with the timeMod stat, e.g. 0.5 gives speed 1.5, but plays at 1
			// once dead.
			animController.speed = IsDead ? 1 : 1 + Stats.timeMod.FloatValue;
		}

		comboTimer += Time.deltaTime;
		if(comboTimer > comboTime)
		{
			if(ComboCount != 0)
			{
				SetComboCount(0);
			}
		}
		
		// The recorded frame uses this frame's state and the ceiling/side contact flag; the force
		// flag is consumed once.
		if(netMoves != null)
		{
			float timeInState = 0;
			Vector3 vel = Vector3.zero;
			NetMovement.MovementState state = GetMovementState(ref timeInState, ref vel);

			netMoves.RecordFrameIfNeeded(
				this,
				vel,
				state,
				timeInState,
				pushingAgainstWall,
				shouldSendPacket);
			shouldSendPacket = false;
		}
		
		
		
		//health bars
		timeSinceLastDamage += Time.deltaTime;		
		// Caps the timer just past the window; e.g. a 2 s window caps it at 3.
		if(timeSinceLastDamage > secondsToShowHealthBarAfterDamage)
		{
			timeSinceLastDamage = secondsToShowHealthBarAfterDamage + 1;
		}
		recentDamage = timeSinceLastDamage <= secondsToShowHealthBarAfterDamage;
		
		//dont show healthbars during pause/menu
		bool canShowHealth = GameManager.Instance == null
				|| GameManager.Instance.CurrentGameState == GameManager.GameState.RUNNING
				|| GameManager.Instance.CurrentGameState == GameManager.GameState.PAUSED;
		
		if(attachedHealthBar != null)
		{
			// Hides the bar when not RUNNING or PAUSED, when hidden or dead, or when the damage is
			// stale and health is above the critical fraction.
			if(!canShowHealth || !IsVisible || Health <= 0 || (!recentDamage && Health > MaxHealth * criticalHealthPercent))
			{
				HideHealthBar();
			}
		}
		else
		{
			// A bar is requested only after fresh damage; low health keeps an existing bar but
			// never requests one.
			if(canShowHealth && IsVisible && !healthBarRequested && Health > 0 && recentDamage)
			{
				ShowHealthBar();
			}
		}
			
		wasTouching = isTouching;
	}

	/// <summary>
	/// Unhooks the instance events and the static buf event; a static event would otherwise keep
	/// calling into this destroyed controller.
	/// </summary>
	protected override void OnDestroy ()
	{
		base.OnDestroy();
		if(CurrentCharacter != null)
		{
			CurrentCharacter.OnEquipmentSpawned -= OnCharacterEquipmentSpawned;
			
			if(JetPackSword != null)
			{
				JetPackSword.OnWeaponDamagedTarget -= DamageTarget;
			}
		}
		BufDamageJaltaria.OnBufDamagedCharacter -= BufDamageTarget;
	}

	/// <summary>
	/// Forwards a target entering the volume to every present jetpack, skipping when this player or
	/// the target has no health left; stats that are not characters are ignored.
	/// </summary>
	private void OnJetpackVolumeTargetEnter(StatBase stats, Collider collider, VolumeForWeaponBase volume)
	{
		//shoudn't happen
		if(health == null || health.IntValue <= 0)
		{
			return;
		}
		
		StatCharacterJaltaria character = stats as StatCharacterJaltaria;
		if(character == null)
		{
			return;
		}
		
		if(JetPackBasic != null && character.health.IntValue > 0)
		{
			JetPackBasic.HandleTriggerVolumeEnter(collider, character);
		}
		if(JetPackSuper != null && character.health.IntValue > 0)
		{
			JetPackSuper.HandleTriggerVolumeEnter(collider, character);
		}
		if(JetPackAbility1 != null && character.health.IntValue > 0)
		{
			JetPackAbility1.HandleTriggerVolumeEnter(collider, character);
		}
		if(JetPackAbility2 != null && character.health.IntValue > 0)
		{
			JetPackAbility2.HandleTriggerVolumeEnter(collider, character);
		}
	}

	/// <summary>
	/// Exits are forwarded regardless of either side's health.
	/// </summary>
	private void OnJetpackVolumeTargetExit(StatBase stats, Collider collider, VolumeForWeaponBase volume)
	{		
		StatCharacterJaltaria character = stats as StatCharacterJaltaria;
		if(character == null)
		{
			return;
		}
		
		if(JetPackBasic != null)
		{
			JetPackBasic.HandleTriggerVolumeExit(collider, character);
		}
		if(JetPackSuper != null)
		{
			JetPackSuper.HandleTriggerVolumeExit(collider, character);
		}
		if(JetPackAbility1 != null)
		{
			JetPackAbility1.HandleTriggerVolumeExit(collider, character);
		}
		if(JetPackAbility2 != null)
		{
			JetPackAbility2.HandleTriggerVolumeExit(collider, character);
		}
	}

	/// <summary>
	/// Ignores hits produced during internal slide or push-out moves. Otherwise it notifies each
	/// ControllerCollisionListener on the hit object, then treats a contact whose normal is within
	/// slopeLimit degrees of up as ground.
	/// </summary>
	protected override void OnControllerColliderHit (ControllerColliderHit hit)
	{
		if(performingSlideMove || movingOutOfPushers)
		{
			return;
		}
		
		base.OnControllerColliderHit (hit);
		
		ControllerCollisionListener[] collisionListeners = hit.collider.GetComponents<ControllerCollisionListener>();
		
		for(int i = 0; i < collisionListeners.Length; i++)
		{
			collisionListeners[i].OnControllerCollision(this, hit);
		}

		isGrounded = Vector3.Angle(hit.normal, Vector3.up) <= charController.slopeLimit;
		
		if(animController != null)
		{
			// SlideBlend is 0 when grounded, 0.666 when moving up against a steep surface and
			// 0.333 otherwise.
			if(isGrounded)
			{
				animController.SetFloat("SlideBlend", 0);
			}
			else if(velocity.y > 0)
			{
				animController.SetFloat("SlideBlend", 0.666f);
			}
			else
			{
				animController.SetFloat("SlideBlend", 0.333f);
			}
		}
		
		if(isGrounded)
		{
			// Landing counts as an impact when vertical speed is at least 1 or at most -7; e.g. -5
			// gives 0 and -8 gives 1.
			landImpact = Velocity.y >= 1 || Velocity.y <= -7 ? 1 : 0;
		}
	}
	
	/// <summary>
	/// Only finger 0 with a single touch down starts a press. An invalid position leaves isTouching
	/// false, so the charge loop exits at once and HandleUntouch skips the super release. Ability
	/// jetpacks may consume the touch; otherwise the charge coroutine starts.
	/// </summary>
	private void HandleTouch(Vector2 touchPos, int fingerId)
	{
		if(fingerId != 0 || SwipeManager.Instance.TouchCount > 1)
		{
			return;
		}
		
		isTouching = IsInputValid(touchPos);
		if(!isTouching)
		{
			return;
		}

		touchStartPos = touchPos;

		if (JetPackAbility1 != null && JetPackAbility1.HandleTouch(touchPos, fingerId))
		{
			return;
		}
		if (JetPackAbility2 != null && JetPackAbility2.HandleTouch(touchPos, fingerId))
		{
			return;
		}

		// Started by name so CancelSuperJetpack can stop it by the same name.
		StartCoroutine("ProcessSuperJetPackInput");
	}
	
	/// <summary>
	/// While the super jetpack is charging, updates the on-screen indicator and direction effect;
	/// the arrow appears only past the dead zone, e.g. a (20,20) drag of about 28 stays hidden with
	/// a zone of 50.
	/// </summary>
	private void HandleTouchMove(Vector2 touchPos, int fingerId)
	{
		if(!IsInputValid(touchPos))
		{
			return;
		}
		
		if(fingerId != 0)
		{
			return;
		}

		if (JetPackAbility1 != null && JetPackAbility1.HandleTouchMove(touchPos, fingerId))
		{
			return;
		}
		if (JetPackAbility2 != null && JetPackAbility2.HandleTouchMove(touchPos, fingerId))
		{
			return;
		}

		if(JetPackSuper != null)
		{
			if(JetPackSuper.CurrentState == WeaponBase.WeaponState.CHARGE_UP)
			{
				Vector2 direction = touchPos - touchStartPos;
				if(direction.sqrMagnitude > 0)
				{
					bool showArrow = (direction.sqrMagnitude >= superChargeDeadZone * superChargeDeadZone);
					
					if(SuperChargeIndicatorUI.Instance != null)
					{
						SuperChargeIndicatorUI.Instance.UpdateDirection(touchPos, showArrow);
					}
						
					if(showArrow)
					{
						JetPackSuper.ShowChargeDirectionFx();
						JetPackSuper.UpdateChargeDirectionFx(direction.normalized);
					}
					else
					{
						JetPackSuper.HideChargeDirectionFx();
					}

				}
			}
		}
	}

	/// <summary>
	/// Stick tilt past 0.25 shows the charge direction effect along it, whatever the charge state.
	/// </summary>
	private void UpdateControllerInput(Vector2 direction, float amount)
	{
		if(amount > 0.25f)
		{
			JetPackSuper.ShowChargeDirectionFx();
			JetPackSuper.UpdateChargeDirectionFx(direction);
		}
		else
		{
			JetPackSuper.HideChargeDirectionFx();
		}
	}
	
	/// <summary>
	/// A release resolves the charge: when charged, with the game running or absent and the drag
	/// past the dead zone, the super fires along the drag with the held chargeTime; otherwise the
	/// charge is cancelled. ClearTouch runs unless the finger is not 0 or an ability consumed the
	/// release.
	/// </summary>
	private void HandleUntouch(Vector2 touchPos, int fingerId)
	{		
		if(fingerId != 0)
		{
			return;
		}

		if (JetPackAbility1 != null && JetPackAbility1.HandleUntouch(touchPos, fingerId))
		{
			return;
		}
		if (JetPackAbility2 != null && JetPackAbility2.HandleUntouch(touchPos, fingerId))
		{
			return;
		}

		if(CurrentCharacter != null && JetPackSuper != null && isTouching)
		{
			// Screen-space drag, widened to a Vector3 with z 0.
			Vector3 swipeDirectionWorld = touchPos - touchStartPos;
			
			if(isCharged
				&& (GameManager.Instance == null || GameManager.Instance.CurrentGameState == GameManager.GameState.RUNNING)
				&& swipeDirectionWorld.sqrMagnitude >= superChargeDeadZone * superChargeDeadZone)
			{
				lastSwipeDirection = swipeDirectionWorld.normalized;
				JetPackSuper.UpdateChargeDirectionFx(lastSwipeDirection);
				hasJetpackFired = true;
				JetPackSuper.FinishChargeUp(chargeTime);
				CalculateFiringValues(true);
				
				//start in the air for packets
				if(netMoves != null)
				{
					netMoves.RecordFrameIfNeeded(this, lastSwipeDirection, NetMovement.MovementState.SUPERJETPACK, 0, false, true);
				}
			}
			else
			{
				CancelSuperJetpack();
			}
		}
		
		ClearTouch();
	}
	
	/// <summary>
	/// Feeds a swipe as finger 0 through the same checks as a real one, including the live touch
	/// count.
	/// </summary>
	public void ForceSwipe(Vector2 swipeDirection)
	{
		HandleSwipe(swipeDirection, 0);
	}
	
	private void HandleSwipe(Vector2 swipeDirection, int fingerId)
	{		
		ProcessSwipe (swipeDirection, fingerId);
	}
	
	/// <summary>
	/// Filters in order: multi-touch, menus outside tutorials, readiness and health, ability
	/// consumption, an active charge, game state and UI under the touch. It then counts the swipe,
	/// fires the basic jetpack along the normalised direction unless charged, and keeps the new
	/// direction only if the fire succeeded. With ignoreTouchCount false, a swipe arriving when
	/// TouchCount is 0 never fires.
	/// </summary>
	private void ProcessSwipe(Vector2 swipeDirection, int fingerId, bool ignoreTouchCount = false)
	{
		if(fingerId != 0 || SwipeManager.Instance.TouchCount > 1)
		{
			return;
		}
		
		if(!TutorialManager.IsInTutorial())
		{
			if(MenuUIManager.Instance != null && MenuUIManager.Instance.ShouldPlayerControllerIgnoreSwipe(swipeDirection))
			{
				return;
			}
			if(MenuManager.Instance != null)
			{
				if(CurrentCharacter == null || JetPackBasic == null || MenuManager.Instance.ShouldPlayerControllerIgnoreSwipe(swipeDirection))
				{
					return;
				}
			}
		}
		
		if(!okToUpdate || health.IntValue <= 0)
		{
			return;
		}
		
		if (JetPackAbility1 != null && JetPackAbility1.HandleSwipe(swipeDirection, fingerId))
		{
			return;
		}
		if (JetPackAbility2 != null && JetPackAbility2.HandleSwipe(swipeDirection, fingerId))
		{
			return;
		}

		if(CurrentCharacter != null && JetPackSuper != null && isCharged)
		{
			return;
		}
		
		if(GameManager.Instance != null)
		{
			if(GameManager.Instance.CurrentGameState != GameManager.GameState.RUNNING
				|| (!TutorialManager.IsInTutorial() && MenuUIManager.IsTouchOverUIElement()))
			{
				return;
			}
			
			// Counted before the fire attempt, so failed fires still count.
			GameManager.Instance.SwipeCount++;
		}

		Vector3 oldSwipeDirection = lastSwipeDirection;
		lastSwipeDirection = swipeDirection.normalized;

		bool bComboFinisherFired = false;

		if(ignoreTouchCount || SwipeManager.Instance.TouchCount == 1)
		{
			if(!isCharged)
			{
				// Drops any super state before the basic dash fires.
				JetPackSuper.Interrupt(false);
				bComboFinisherFired = JetPackBasic.FireWeapon(null);
				hasJetpackFired = true;
				
				if(netMoves != null)
				{
					if(bComboFinisherFired)
					{
						netMoves.RecordFrameIfNeeded(this, lastSwipeDirection, NetMovement.MovementState.JETPACK, 0, false, true);
					}
				}
			}
		}
		
		if(bComboFinisherFired)
		{
			isAttacking = false;
			CalculateFiringValues(false);
		}
		else
		{
			// Restores the old direction so a failed swipe does not change facing.
			lastSwipeDirection = oldSwipeDirection;
		}
	}
	
	/// <summary>
	/// Two-finger gestures go only to abilities; when one consumes it, any super charge the first
	/// finger started is cancelled.
	/// </summary>
	private void HandleTouchTwoFinger(Vector2 touchPos1, Vector2 touchPos2, int fingerId1, int fingerId2)
	{
		if(!IsInputValid(touchPos1) || !IsInputValid(touchPos2))
		{
			return;
		}

		if (JetPackAbility1 != null && JetPackAbility1.HandleTouchTwoFinger(touchPos1, touchPos2, fingerId1, fingerId2))
		{
			CancelSuperJetpack();
			return;
		}
		if (JetPackAbility2 != null && JetPackAbility2.HandleTouchTwoFinger(touchPos1, touchPos2, fingerId1, fingerId2))
		{
			CancelSuperJetpack();
			return;
		}
	}
	
	private void HandleUntouchTwoFinger(Vector2 touchPos1, Vector2 touchPos2, int fingerId1, int fingerId2)
	{
		if (JetPackAbility1 != null && JetPackAbility1.HandleUntouchTwoFinger(touchPos1, touchPos2, fingerId1, fingerId2))
		{
			return;
		}
		if (JetPackAbility2 != null && JetPackAbility2.HandleUntouchTwoFinger(touchPos1, touchPos2, fingerId1, fingerId2))
		{
			return;
		}
	}
	
	/// <summary>
	/// Taps are offered only to abilities.
	/// </summary>
	private void HandleTap(Vector2 tapPos, int fingerId)
	{
		if(!IsInputValid(tapPos))
		{
			return;
		}
		
		if (JetPackAbility1 != null && JetPackAbility1.HandleTap(tapPos, fingerId))
		{
			return;
		}
		if (JetPackAbility2 != null && JetPackAbility2.HandleTap(tapPos, fingerId))
		{
			return;
		}
	}

	/// <summary>
	/// Context decides: in a game, only RUNNING or COUNTDOWN not directly after REVIVE; with a
	/// level but no GameManager, a tutorial or a touch off the UI; in menus, a touch the menu does
	/// not claim with no menu open; otherwise false. A dead player never passes, and touchPos
	/// matters only in the menu case.
	/// </summary>
	private bool IsInputValid(Vector2 touchPos)
	{
		if(IsDead)
		{
			return false;
		}
		if(GameManager.Instance != null)
		{
			return (GameManager.Instance.CurrentGameState == GameManager.GameState.RUNNING
				|| GameManager.Instance.CurrentGameState == GameManager.GameState.COUNTDOWN)
				&& GameManager.Instance.OldGameState != GameManager.GameState.REVIVE;
		}
		else if(Level.Instance != null)
		{
			return TutorialManager.IsInTutorial() || !MenuUIManager.IsTouchOverUIElement();
		}
		else if(MenuManager.Instance != null)
		{
			return !MenuManager.Instance.ShouldPlayerControllerIgnoreTouch(touchPos) && MenuManager.Instance.CurrentMenu == null;
		}
		return false;
	}
	
	/// <summary>
	/// Hides the charge indicator and effect only if a touch was active, then resets all per-touch
	/// charge state.
	/// </summary>
	public void ClearTouch()
	{
		if(CurrentCharacter != null && JetPackSuper != null && isTouching)
		{
			if(SuperChargeIndicatorUI.Instance != null)
			{
				SuperChargeIndicatorUI.Instance.Hide();
			}	
			JetPackSuper.HideChargeDirectionFx();
		}
		isTouching = false;
		isCharged = false;
		isTouching = false;
		hasJetpackFired = false;
		chargeTime = 0;
	}
	
	/// <summary>
	/// Each frame while the touch is held, no menu is open, nothing has fired and victory is off,
	/// it adds unscaled hold time. Below chargeTimeMin it only restarts the lerp clock. Past it, it
	/// updates charging, notifies an interruption once when crossing the threshold without power,
	/// and with power marks charged, eases velocity toward zero and fires the super once to enter
	/// its charge phase; a failed fire ends the loop.
	/// </summary>
	protected IEnumerator ProcessSuperJetPackInput ()
	{
		isCharged = false;
		while((MenuManager.Instance == null || MenuManager.Instance.CurrentMenu == null)
			&& isTouching
			&& !hasJetpackFired
			&& !victoryModeActive)
		{
			yield return null;

			bool wasReady = chargeTime > JetPackSuper.chargeTimeMin;
			chargeTime = Mathf.Min(chargeTime + Time.unscaledDeltaTime, JetPackSuper.chargeTimeMax);
			if (chargeTime >= JetPackSuper.chargeTimeMin) {
				
				JetPackSuper.UpdateCharging (chargeTime);
				
				if(!wasReady && !isCharged && !JetPackSuper.HasPower)
				{
					JetPackSuper.NotifyInterrupted();
				}
				
				if (JetPackSuper.HasPower) {
					
					isCharged = true;
					
					// The lerp fraction is a quarter of the seconds since the threshold, reaching
					// 1 after 4 s; e.g. at 2 s each frame removes half of the remaining velocity.
					Velocity = Vector2.Lerp (
						Velocity,
						new Vector3 (0, 0),
						(Time.time - startChargeLerpTime) * 0.25f);
					
					// A super still firing or exiting is interrupted so the new charge can begin.
					if (JetPackSuper.CurrentState == WeaponBase.WeaponState.FIRING
						|| JetPackSuper.CurrentState == WeaponBase.WeaponState.EXITING_FIRE) {
						JetPackSuper.Interrupt(false);
					}
					
					if (!JetPackSuper.IsSimulating ()) {
						JetPackBasic.Interrupt(false);
						
						bool success = JetPackSuper.FireWeapon (null);
						if (success) {
							if(SuperChargeIndicatorUI.Instance != null)
							{
								SuperChargeIndicatorUI.Instance.Show(touchStartPos);
							}
						} else {
							break;
						}
					}

				}
			} else {
				startChargeLerpTime = Time.time;
			}
		}
		
		// Reached when the touch ends, a dash fires, a menu opens, victory starts or the fire
		// fails; a later release then takes the cancel path.
		isCharged = false;
	}
	
	/// <summary>
	/// Stops the charge coroutine by name and interrupts the super jetpack only while
	/// IsTryingToFire reports true.
	/// </summary>
	public void CancelSuperJetpack()
	{
		StopCoroutine ("ProcessSuperJetPackInput");
		if(JetPackSuper != null && JetPackSuper.IsTryingToFire)
		{
			JetPackSuper.Interrupt(false);
		}
	}
	
	/// <summary>
	/// Sets DashBlend from the swipe and SlideBlend to -1, then picks the clip: Super when a super
	/// dash uses its own animations, otherwise Dash 0 or Dash 1 by attackState.
	/// </summary>
	protected void CalculateFiringValues (bool isSuper)
	{
		CalculateAngles ();

		animController.SetFloat("SlideBlend",-1);
		
		if(isSuper && this.JetPackSuper.useSuperAnimations)
		{
			animController.Play("Super", 0 , 0);
		}
		else if (attackState == AttackState.Left)
		{
			animController.Play("Dash 0", 0 , 0);
		}
		else if (attackState == AttackState.Right)
		{
			animController.Play("Dash 1", 0 , 0);
		}
	}
	
	public override float Get2dRotationFromDirection ()
	{	
		// Degrees from (0,-1)		
		float angle = -Mathf.Asin(lastSwipeDirection.y); // Unity is left-handed
		// e.g. (1,0) gives 0 degrees, (0,-1) gives 90, (-1,0) gives 180 and (0,1) gives -90.
		if(lastSwipeDirection.x < 0) angle = Mathf.PI - angle;
		
		return angle * Mathf.Rad2Deg;		
	}
	
	/// <summary>
	/// Re-initialises the max stat and fills current health to it only when asked; UpdateMaxPower
	/// does the same for power.
	/// </summary>
	public void UpdateMaxHealth(int newMaxHealth, bool regenHealth)
	{
		maxHealth.Init(newMaxHealth);
		if(regenHealth)
		{
			health.SetIntValue(newMaxHealth);
		}
	}

	public void UpdateMaxPower(int newMaxPower, bool regenPower)
	{
		maxPower.Init(newMaxPower);
		if(regenPower)
		{
			power.SetIntValue(newMaxPower);
		}
	}

	/// <summary>
	/// Any loss resets the combo with tookDamage set, restarts the health bar timer and clears the
	/// run's no-damage flag; dropping to a quarter of max or below while alive may show the
	/// low-health tutorial, e.g. with max 100, values 1 to 25 qualify.
	/// </summary>
	protected override void OnHealthChanged (int delta, int newValue, int maxValue)
	{
		if(delta < 0)
		{
			SetComboCount(0, true);
			timeSinceLastDamage = 0;
			if(GameManager.Instance != null)
			{
				GameManager.Instance.NoDamageThisRun = false;
			}
			if(!TutorialManager.IsInTutorial() && GameManager.Instance != null && newValue > 0 && !TutorialManager.IsInTutorial() && newValue <= maxHealth.IntValue >> 2)
			{
				TutorialManager.ShowTutorialIfNeeded(TutorialId.LowHealth, HUD.Instance, false);
			}
		}
		
		base.OnHealthChanged (delta, newValue, maxValue);
	}

	/// <summary>
	/// Notifies listeners on every call, even when the count is unchanged.
	/// </summary>
	public void SetComboCount(int newCount, bool tookDamage = false)
	{
		ComboCount = newCount;
		if(newCount > MaxComboCount)
		{
			MaxComboCount = newCount;
		}

		if(OnComboCountChanged != null)
		{
			OnComboCountChanged(ComboCount, tookDamage);
		}
	}

	public void ResetComboTimer()
	{
		comboTimer = 0;
	}
	
	public void ShowHUD(bool show)
	{
		if(OnHUDVisibilityChanged != null)
		{
			OnHUDVisibilityChanged(show);
		}
	}
	
	public void ZoomCameraToOffset (float cameraZoomDistance, float cameraVerticalOffset, float cameraLateralOffset, float cameraZoomTime, OnCameraZoomComplete OnCameraZoomComplete)
	{
		// The explicit cast passes null through, so the null check covers a missing controller;
		// the two methods below follow the same pattern.
		CameraController cameraController = (CameraController)CameraVolumeController;
		if(cameraController != null)
		{
			cameraController.ZoomCameraToOffset(cameraZoomDistance, cameraVerticalOffset, cameraLateralOffset, cameraZoomTime, OnCameraZoomComplete);
		}
	}
	
	public void UnzoomCameraOffset (float cameraZoomTime)
	{
		CameraController cameraController = (CameraController)CameraVolumeController;
		if(cameraController != null)
		{
			cameraController.UnzoomCameraOffset(cameraZoomTime);
		}
	}
	
	public void FreezeCamera(bool freeze)
	{
		CameraController cameraController = (CameraController)CameraVolumeController;
		if(cameraController != null)
		{
			cameraController.freezeCamera = freeze;
		}
	}
	
	/// <summary>
	/// Stops motion, plays Death and hides all renderers after 1 s; a pending ShowAfterSpawn
	/// refuses to reveal while IsDead.
	/// </summary>
	public override void Kill ()
	{
		Velocity = Vector3.zero;
		
		animController.Play("Death");
		
		Invoke("HideAfterDeath", 1);
	}
	
	protected void ShowAfterSpawn()
	{
		if(!IsDead)
		{
			IsVisible = true;
		}
	}
	
	protected void HideAfterDeath()
	{
		IsVisible = false;
	}
	
	protected override void Died ()
	{
		Kill();
		if(onDied != null)
		{
			onDied(this);	
		}
	}

	/// <summary>
	/// Registers the mesh and all of its children, inactive ones included, so visibility toggles
	/// reach them.
	/// </summary>
	public override void AttachToSocket (Renderer subMesh, Socket socket)
	{
		base.AttachToSocket(subMesh, socket);
		
		if(subMesh != null)
		{
			Renderer[] subRenderers = subMesh.GetComponentsInChildren<Renderer>(true);
			foreach(Renderer subRenderer in subRenderers)
			{
				 AttachRenderer(subRenderer);
			}
		}
	}
	
	/// <summary>
	/// A newly added renderer adopts the current visibility at once.
	/// </summary>
	public void AttachRenderer(Renderer subMesh)
	{
		if(!attachedRenderers.Contains(subMesh))
		{
			attachedRenderers.Add(subMesh);
			subMesh.enabled = IsVisible;
		}
	}
	
	public void DetachRenderer(Renderer subMesh)
	{
		attachedRenderers.Remove(subMesh);
	}
	
	/// <summary>
	/// Rebuilds only when no level load is pending and something differs: no current character, an
	/// equipped id that does not match its slot's item (an empty slot counts as -1), a different
	/// character, or a tier other than the spawned one. A selection above the unlocked tier is
	/// clamped first, so the clamp alone can trigger a rebuild.
	/// </summary>
	public bool CheckUpdateCharacter(CharacterJaltaria newCharacter)
	{
		if(LevelLoader.HasLevelToLoad)
		{
			return false;
		}
		
		bool itemsChanged = CurrentCharacter == null;
		if(!itemsChanged)
		{
			for (int i = 0; i < CurrentCharacter.EquippedIds.Length; ++i)
			{
				int itemID = CurrentCharacter.EquippedIds[i];
				int slotID = CurrentCharacter.EquipSlots[i] != null ? CurrentCharacter.EquipSlots[i].ItemID : -1;
				if(itemID != slotID)
				{
					itemsChanged = true;
					break;
				}
			}
		}
		
		if(newCharacter.SelectedTier > newCharacter.UnlockedTier)
		{
			newCharacter.SelectTier(newCharacter.UnlockedTier);
		}
		
		if(itemsChanged
			|| CurrentCharacter != newCharacter
			|| spawnedTier != newCharacter.SelectedTier)
		{
			ReInitPlayer(newCharacter);
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Destroys the old visual model and clears initialized and okToUpdate, so the next Init run
	/// repeats setup and Update stays idle until equipment spawns again.
	/// </summary>
	public void ReInitPlayer(CharacterJaltaria newCharacter)
	{
		if(CurrentCharacter != null)
		{
			if(animController != null)
			{
				Destroy(animController.gameObject);
			}
			animController = null;
			mesh = null;
		}
		
		initialized = false;
		okToUpdate = false;
		
		Init(newCharacter);
	}
	
	/// <summary>
	/// Requests a bar from the AttachedHealthBars factory; nothing happens when that factory is not
	/// registered, and the result arrives later in HealthBarSpawned.
	/// </summary>
	private void ShowHealthBar()
	{
		if(UIFactory.UIFactories.ContainsKey("AttachedHealthBars"))
		{
			healthBarRequested = true;
			UIFactory.UIFactories["AttachedHealthBars"].RequestSpawn(HealthBarSpawned);
		}
	}
	
	private void HideHealthBar()
	{
		if(attachedHealthBar != null)
		{
			attachedHealthBar.Hide();
			attachedHealthBar = null;
			healthBarRequested = false;
		}
	}
	
	/// <summary>
	/// A bar that arrives after stats are gone is destroyed instead of shown.
	/// </summary>
	private void HealthBarSpawned(Transform spawned)
	{
		attachedHealthBar = spawned.GetComponent<AttachedHealthBar>();
		if(attachedHealthBar != null)
		{
			if(stats != null)
			{
				attachedHealthBar.Show(stats, healthBarWorldOffset);
			}
			else
			{
				attachedHealthBar.DelayedDestroy();
			}
		}
	}

	/// <summary>
	/// Turns any active dash into plain Velocity so Update's slowdown eases out from the dash
	/// speed, records the start point and fires the Victory trigger.
	/// </summary>
	public  void TriggerVictoryMode()
	{
		victoryModeActive = true;
		if(JetPackBasic.IsSimulating())
		{
			Velocity = lastSwipeDirection * JetPackBasic.Simulate();
		}
		else if(JetPackSuper.IsSimulating())
		{
			Velocity = lastSwipeDirection * JetPackSuper.Simulate();
		}
		victoryModeInitialXVelocity = Velocity.x;
		victoryModeInitialPosition = Center;	
		victoryModeSlowDownPerc = 0.0f;
		animController.SetTrigger("Victory");
	}

	/// <summary>
	/// Acts only when facing left; overwriting lastSwipeDirection also resets the stored dash
	/// direction. FaceLeft mirrors this.
	/// </summary>
	public void FaceRight()
	{	
		if(!IsFacingRight)
		{
			Vector2 facingDirection = new Vector2(1.0f, 0.0f);
			lastSwipeDirection = facingDirection;
			Transform animTransform = (animControllerParent != null ? animControllerParent.transform : animController.transform);
			animTransform.rotation = Quaternion.LookRotation(GetWorldMove(facingDirection, 1.0f));
			
			UpdateFacingDirection(animTransform);
		}
	}
		
	public void FaceLeft()
	{
		if(IsFacingRight)
		{
			Vector2 facingDirection = new Vector2(-1.0f, 0.0f);
			lastSwipeDirection = facingDirection;
			Transform animTransform = (animControllerParent != null ? animControllerParent.transform : animController.transform);
			animTransform.rotation = Quaternion.LookRotation(GetWorldMove(facingDirection, 1.0f));
			
			UpdateFacingDirection(animTransform);
		}
	}
	
	/// <summary>
	/// Cancels any running fall-off, then adds and clamps the total magnitude; e.g. adding (3,0)
	/// twice with a max of 5 gives (5,0).
	/// </summary>
	public void AddVelocityMod(Vector2 amount, float maxSpeed)
	{
		if(velocityModFallOffActive)
		{
			StopCoroutine("DoVelocityModFallOff");
			velocityModFallOffActive = false;
		}
		velocityMod += amount;
		velocityMod = Vector2.ClampMagnitude(velocityMod, maxSpeed);
	}
	
	/// <summary>
	/// Restarts the fall-off at the given rate, in units per second.
	/// </summary>
	public void FallOffVelocityMod(float deaccelerationRate)
	{
		if(velocityModFallOffActive)
		{
			StopCoroutine("DoVelocityModFallOff");
			velocityModFallOffActive = false;
		}
		StartCoroutine("DoVelocityModFallOff", deaccelerationRate);
	}
	
	/// <summary>
	/// Waits a frame before the first step and finishes once velocityMod reaches exactly zero,
	/// which MoveTowards lands on.
	/// </summary>
	protected IEnumerator DoVelocityModFallOff(float deaccelerationRate)
	{
		velocityModFallOffActive = true;
		do
		{
			yield return null;
			velocityMod = Vector2.MoveTowards(velocityMod, Vector2.zero, deaccelerationRate * Time.deltaTime);
		} while(velocityMod != Vector2.zero);
		velocityModFallOffActive = false;
	}
	
	/// <summary>
	/// Restores full health, stops all motion and jetpacks, releases node control and disables the
	/// CharacterController; the COUNTDOWN to RUNNING change with ReviveCount above 0 re-enables it.
	/// A non-checkpoint furthest room is reset and re-initialised, the player is placed 0.1 above
	/// the last open door of the room before it, and the camera volume is refreshed. A revive buf
	/// prefab is then parented to the player.
	/// </summary>
	public void OnRevive()
	{
		Stats.ResetRuntime();
		health.SetIntValue(maxHealth.IntValue);
		Velocity = Vector2.zero;
		velocityMod = Vector2.zero;
		ClearKnockback();
		JetPackSword.Interrupt(false);
		JetPackBasic.Interrupt(false);
		JetPackSuper.Interrupt(false);
		if(JetPackAbility1 != null)
		{
			JetPackAbility1.Interrupt(false);
		}
		if(JetPackAbility2 != null)
		{
			JetPackAbility2.Interrupt(false);
		}
		
		if(ControllingMovementNode != null)
		{
			ControllingMovementNode.ReleaseControl();
		}
		
		CharacterController.enabled = false;
		
		LevelSegment furthestRoomReached = GameManager.Instance.FurtherestRoomReached;
		if(furthestRoomReached != null)
		{
			if(!furthestRoomReached.isCheckpointSegment)
			{
				GameManager.Instance.ResetFurtherestRoomBotKills();
				furthestRoomReached.CleanUp();
				furthestRoomReached.ResetRuntime();
				furthestRoomReached.Init(true);
			}
			LevelSegment prevRoom = Level.Instance.GetLevelSegmentBefore(furthestRoomReached);
			if(prevRoom != null)
			{
				int freeDoor = Level.GetLastOpenDoor(prevRoom.doorways);
				if(freeDoor >= 0)
				{
					transform.position = prevRoom.doorways[freeDoor].locationMarker.transform.position + new Vector3(0, 0.1f, 0);
					// Leaves the current camera volume explicitly before asking for a new one.
					CameraVolumeController.OnTriggerExit(CameraVolumeController.CurrentCameraVolume.GetComponent<Collider>());
					CameraVolumeController.UpdateCameraVolume();
				}
			}
		}
		
		Transform reviveBufPrefab = Resources.Load<Transform>(PlayerReviveBufPrefabPath);
		Transform playerReviveBuf = Instantiate(reviveBufPrefab, transform.position, transform.rotation) as Transform;
		playerReviveBuf.parent = transform;
	}
	
	/// <summary>
	/// Declining a revive runs the normal death path.
	/// </summary>
	public void OnPlayerRefusedRevive()
	{
		Died();
	}

	/// <summary>
	/// Side used for the next attack clip and dash clip.
	/// </summary>
	public enum AttackState
	{
		Left = 0,
		Right = 1
	}
}
