/*
 * Base behaviour for pet abilities: the trigger mode decides what starts an execution, such as a
 * tap, a drop in the owner's health, a repeating cooldown loop, or an outside call. StartExecution
 * fills default parameters, then ProcessExecution runs the subclass's ExecuteAbility coroutine
 * with the active effect shown. It then waits out the cooldown before the ability is ready again.
 * Init needs Pet to be set, because it reads Pet.Owner for input, health and weapon ownership.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class PetAbility : MonoBehaviour
{
	public PetAbilityTrigger trigger = PetAbilityTrigger.None;
	public PetAbilityTriggerParam[] triggerParams;
	public float cooldown;
	public WeaponBase weapon;

	public VfxManager abilityActiveFx;
	public Transform abilityActiveParentTransform;
	private VfxManager abilityActiveFxInst;

	public VfxManager targetIndicatorFx;
	private VfxManager targetIndicatorFxInst;

	/// <summary>
	/// abilityReady is false from the start of an execution until its cooldown ends, while
	/// abilityActive is true only while ExecuteAbility runs.
	/// </summary>
	private bool abilityReady = true;
	private bool abilityActive;
	abstract protected IEnumerator ExecuteAbility(Dictionary<string, object> parameters = null);
	
	private PetController pet;
	private SwipeManager registeredSwipeManager;
	private StatBase.StatIntValueTransient registeredHealthStat;

	public static PrefabSpawnPool FxPool { get { return PrefabSpawnPool.GetSpawnPool( "PetAbilityFx" ); } }

	public bool AbilityActive { get { return abilityActive; } }
	/// <summary>
	/// Subclasses can add conditions here; the polling and input paths check this property, but
	/// StartExecution checks only the private field.
	/// </summary>
	public virtual bool AbilityReady { get { return abilityReady && gameObject.activeInHierarchy; } }
	public PetController Pet 
	{
		get { return pet; }
		set { pet = value; }
	}
	
	/// <summary>
	/// OnCooldown is not handled by this switch; it is started after the weapon setup below.
	/// </summary>
	public virtual void Init()
	{
		switch(trigger)
		{
			case PetAbilityTrigger.None:
				break;
			case PetAbilityTrigger.Tap:
				RegisterForTouchInput();
				break;
			case PetAbilityTrigger.OnPlayerLowHealth:
				RegisterForPlayerLowHealth();
				break;
		}
		
		if(weapon != null)
		{
			weapon.Owner = Pet.GetComponent<StatCharacter>();
			// If the pet has no StatCharacter of its own, the weapon's damage is attributed to the
			// owner's stats.
			if(weapon.Owner == null) {
				weapon.Owner = Pet.Owner.Stats;
			}
			weapon.EntityOwner = Pet.Owner;
			weapon.Init();
			weapon.OnWeaponDamagedTarget += OnDamagedTarget;
		}

		// Coroutines are stopped and the flags reset so a repeated Init leaves a single cooldown
		// loop, whose first attempt comes after 5 seconds.
		if(trigger == PetAbilityTrigger.OnCooldown)
		{
			StopAllCoroutines();
			HideActiveFx();
			abilityActive = false;
			abilityReady = true;
			StartCoroutine( ExecuteOnCooldown( 5f ) );
		}
	}
	
	public virtual void OnEnable()
	{
		// Does nothing until Pet has been assigned; after that, each enable restarts the ability
		// in a clean, ready state.
		if(Pet != null)
		{
			StopAllCoroutines();
			HideActiveFx();
			abilityActive = false;
			abilityReady = true;
			if(trigger == PetAbilityTrigger.OnCooldown)
			{
				StartCoroutine( ExecuteOnCooldown( 5f ) );
			}
		}
	}
	
	/// <summary>
	/// Returns the first entry whose name matches. For example, with no "HealthPercentageThreshold"
	/// entry, OnHealthChanged gets 0.25.
	/// </summary>
	protected float GetTriggerParam(string name, float defaultValue)
	{
		if(triggerParams != null)
		{
			for(int i = 0; i < triggerParams.Length; i++)
			{
				if(triggerParams[i].name == name)
				{
					return triggerParams[i].value;
				}
			}
		}
		return defaultValue;
	}

	virtual protected void OnDestroy()
	{
		UnregisterForTouchInput();
		UnregisterForPlayerLowHealth();
		if(weapon != null)
		{
			weapon.OnWeaponDamagedTarget -= OnDamagedTarget;
		}
	}

	virtual protected void PopulateDefaultParameters(ref Dictionary<string, object> parameters)
	{}

	public void StartExecution( Dictionary<string, object> parameters = null )
	{
		// add default parameters...
		if( parameters == null ) { parameters = new Dictionary<string, object>(); }
		// Defaults are filled before the readiness check, so they are computed even when the call
		// is then refused.
		PopulateDefaultParameters( ref parameters );

		// trigger...
		if( abilityReady )
		{
			StartCoroutine( ProcessExecution( parameters ) );
		} else
		{
			Debug.Log( "Unable to execute ability, ability is not ready! -- " + name );
		}
	}

	/// <summary>
	/// A cooldown of zero or less makes the ability ready again as soon as ExecuteAbility finishes.
	/// </summary>
	private IEnumerator ProcessExecution( Dictionary<string, object> parameters = null )
	{
		abilityReady = false;
		ShowActiveFx(abilityActiveParentTransform != null ? abilityActiveParentTransform : Pet.transform);
		abilityActive = true;
		yield return StartCoroutine( ExecuteAbility( parameters ) );
		abilityActive = false;
		HideActiveFx();
		if( cooldown > 0 )
		{
			yield return new WaitForSeconds( cooldown );
		}
		abilityReady = true;

		// This keeps the OnCooldown loop going: each finished execution schedules the next one
		// with no extra delay.
		if(trigger == PetAbilityTrigger.OnCooldown)
		{
			// with the OnCooldown mode, start the cooldown over and wait for it to become ready again
			StartCoroutine( ExecuteOnCooldown( 0 ) );
		}
	}
	
	private IEnumerator ExecuteOnCooldown(float delay)
	{
		if( delay > 0 )
		{
			yield return new WaitForSeconds( delay );
		}

		// Polls every 0.25 seconds. For example, CollectCoinPetAbility stays not ready while no
		// loot is in range, so the loop waits here until some appears.
		while( AbilityActive || !AbilityReady )
		{
			yield return new WaitForSeconds(0.25f);
		}

		StartExecution();
	}

	protected void RegisterForTouchInput()
	{
		// Unregistering first keeps a single subscription to each event; nothing is registered if
		// the owner has no SwipeManager.
		UnregisterForTouchInput();
		if(Pet != null && Pet.Owner != null)
		{
			SwipeManager sm = Pet.Owner.GetComponent<SwipeManager>();
			if(sm)
			{
				registeredSwipeManager = sm;
				registeredSwipeManager.OnSwipe += HandleSwipe;
				registeredSwipeManager.OnTouch += HandleTouch;
				registeredSwipeManager.OnUntouch += HandleUntouch;
				registeredSwipeManager.OnTap += HandleTap;
			}
		}
	}

	protected void UnregisterForTouchInput()
	{
		if(registeredSwipeManager != null)
		{
			registeredSwipeManager.OnSwipe -= HandleSwipe;
			registeredSwipeManager.OnTouch -= HandleTouch;
			registeredSwipeManager.OnUntouch -= HandleUntouch;
			registeredSwipeManager.OnTap -= HandleTap;
			registeredSwipeManager = null;
		}
	}

	protected void RegisterForPlayerLowHealth()
	{
		if(Pet != null && Pet.Owner != null && Pet.Owner.Stats != null)
		{
			registeredHealthStat = Pet.Owner.Stats.health;
			registeredHealthStat.OnStatChanged += OnHealthChanged;
		}
	}
	
	protected void UnregisterForPlayerLowHealth()
	{
		if(registeredHealthStat != null)
		{
			registeredHealthStat.OnStatChanged -= OnHealthChanged;
		}
	}

	virtual protected void OnHealthChanged(int delta, int newValue, int maxValue)
	{
		// Health changes during an execution or its cooldown are ignored, not queued.
		if(AbilityActive || !AbilityReady)
			return;

		// For example, newValue 20 and maxValue 100 give 0.2, which is at or below the default
		// 0.25 and triggers. A maxValue of zero gives infinity or NaN, so the comparison fails.
		float healthPercent = (float)newValue / (float)maxValue;
		if(healthPercent <= GetTriggerParam("HealthPercentageThreshold", 0.25f))
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			if(Pet != null && Pet.Owner != null)
			{
				// The owner is both the target and the position, for abilities that act on the
				// player.
				parameters["Target"] = Pet.Owner;
				parameters["Position"] = Pet.Owner.Center;
			}
			StartExecution(parameters);
		}
	}

	virtual protected void HandleTouch( Vector2 touchPos, int fingerId )
	{}
	
	virtual protected void HandleUntouch( Vector2 touchPos, int fingerId )
	{}
	
	virtual protected void HandleSwipe( Vector2 swipeDirection, int fingerId )
	{}
	
	/// <summary>
	/// A tap starts the ability only when the ray from the main camera through the tap hits a
	/// camera volume with a valid result, and that hit point becomes "Position".
	/// </summary>
	virtual protected void HandleTap( Vector2 tapPos, int fingerId )
	{
		if(AbilityActive || !AbilityReady)
			return;

		if(trigger == PetAbilityTrigger.Tap)
		{
			// verify the tap position
			Dictionary<string, object> parameters = new Dictionary<string, object>();

			// get the lane width segment info...
			Ray ray = UnityEngine.Camera.main.ScreenPointToRay( tapPos );
			CameraVolume.RayResult rayResult;
			CameraVolume camVol = CameraVolumeController.GetCameraVolumeForRay( ray, false, out rayResult );

			if(camVol != null && rayResult.valid)
			{
				parameters["Position"] = rayResult.pos;
				StartExecution(parameters);
			}
		}
	}

	/// <summary>
	/// Each hit by the pet's weapon adds one to the owner's combo and restarts its combo timer.
	/// </summary>
	virtual protected void OnDamagedTarget(StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount, UnityEngine.Component damageSource)
	{
		if( Pet != null && Pet.Owner != null )
		{
			Pet.Owner.SetComboCount( Pet.Owner.ComboCount + 1 );
			Pet.Owner.ResetComboTimer();
		}
	}

	/// <summary>
	/// Ends when the state is reached or after about timeout seconds of frame time, without telling
	/// the caller which happened.
	/// </summary>
	public IEnumerator WaitForPetAnimatorStateToStart(string stateName, float timeout = 5.0f)
	{
		float timer = timeout;
		while(!Pet.IsAnimatorInState(stateName))
		{
			yield return null;
			timer -= Time.deltaTime;
			if(timer <= 0)
				break;
		}
	}

	/// <summary>
	/// Only one target indicator exists at a time; any previous one is ended before a new one is
	/// spawned.
	/// </summary>
	public void ShowTargetFx(Vector3 position)
	{
		if(targetIndicatorFxInst != null)
			HideTargetFx();

		if( targetIndicatorFx != null )
		{
			Transform fxInst = FxPool.Spawn( targetIndicatorFx.transform, position, new Quaternion() );
			targetIndicatorFxInst = fxInst.GetComponent<VfxManager>();
			targetIndicatorFxInst.StartFx( 0, null, FxPool );
		}
	}

	public void ShowTargetFx(Transform parent)
	{
		if(targetIndicatorFxInst != null)
			HideTargetFx();
		
		if( targetIndicatorFx != null )
		{
			Transform fxInst = FxPool.SpawnWithParent( targetIndicatorFx.transform, parent );
			targetIndicatorFxInst = fxInst.GetComponent<VfxManager>();
			targetIndicatorFxInst.StartFx( 0, parent, FxPool );
		}
	}

	public void HideTargetFx()
	{
		if( targetIndicatorFxInst != null )
		{
			targetIndicatorFxInst.EndFx(false);
			targetIndicatorFxInst = null;
		}
	}

	/// <summary>
	/// Follows the same single-instance rule as the target indicator; ProcessExecution calls this
	/// before ExecuteAbility and hides it afterwards.
	/// </summary>
	public void ShowActiveFx(Transform parent)
	{
		if(abilityActiveFxInst != null)
			HideActiveFx();
		
		if( abilityActiveFx != null )
		{
			Transform fxInst = FxPool.SpawnWithParent( abilityActiveFx.transform, parent );
			abilityActiveFxInst = fxInst.GetComponent<VfxManager>();
			abilityActiveFxInst.StartFx( 0, parent, FxPool );
		}
	}

	public void HideActiveFx()
	{
		if( abilityActiveFxInst != null )
		{
			abilityActiveFxInst.EndFx(false);
			abilityActiveFxInst = null;
		}
	}

	virtual protected bool IsValidTarget(MonoBehaviour target)
	{
		// cannot target ourselves
		if( target == this )
		{
			return false;
		}

		// if it is a dead entity, it'd be invalid
		if( target is EntityController && (target as EntityController).IsDead )
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Searches only active components under the owner's current segment. It keeps the valid target
	/// nearest the pet, among those within maxDistanceFromPlayer of the owner. Distances are
	/// compared squared, so a range of 10 is checked as 100.
	/// </summary>
	protected T GetClosestTarget<T>(float maxDistanceFromPlayer) where T : MonoBehaviour
	{
		if( Pet == null || Pet.Owner == null || Pet.Owner.CurrentSegment == null )
		{
			// no owner or no segment...
			return null;
		}
		
		float maxDistance2router = maxDistanceFromPlayer * maxDistanceFromPlayer;
		T closestTarget = null;
		// This squared start value means a candidate 1000 or more units from the pet is never
		// chosen.
		float closestTargetDist2Pet = 1000000;
		
		T[] targets = Pet.Owner.CurrentSegment.GetComponentsInChildren<T>(false); // limit the search to only within the same segment!
		foreach(T t in targets)
		{
			if( !IsValidTarget( t ) )
				continue;
			
			// if it is a EntityController, then use the entity center for the position, otherwise, just the transform
			Vector3 tPos = t.transform.position;
			// Entities are measured from their center, not their transform origin.
			if( t is EntityControllerBase ) { tPos = (t as EntityControllerBase).Center; }

			// distances
			float dist2pet = (tPos - Pet.Center).sqrMagnitude;
			float dist2owner = (tPos - Pet.Owner.Center).sqrMagnitude;

			// make sure the target is within range of the owner
			if( dist2pet < closestTargetDist2Pet && dist2owner <= maxDistance2router )
			{
				// is closest target...
				closestTarget = t;
				closestTargetDist2Pet = dist2pet;
			}
		}
		
		return closestTarget;
	}
	
}
