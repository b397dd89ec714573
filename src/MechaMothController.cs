/*
 * Boss controller for the moth. Behaviour-tree tasks call its Get methods and pass in shared
 * variables, which it fills with positions taken from the nav points in its spawn metadata. It
 * also adds up damage as a fraction of max health. Each time that sum reaches
 * injuredPhaseThreshold, it interrupts its weapons, stops moving, restarts its behaviour tree,
 * plays a react animation, sets phase 5 and shuts off both wind volumes. Mini moths are spawned
 * from two factories in turn, and each spawned moth is kept from counting as a bot kill until
 * shortly after it dies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

public class MechaMothController : BossController 
{
	public Transform projectileWeaponAimParent;
	/// <summary>
	/// Sum of damage fractions since the last injured reaction. It is reset by Init and each time
	/// the threshold is reached.
	/// </summary>
	protected float damagePercentageCounter = 0.0f;
	
	public Transform miniMothSpawnLocation;
	
	/// <summary>
	/// Factory used by SpawnMiniMoth. It stays null until SelectMiniMothToSpawn first runs.
	/// </summary>
	protected BotFactory selectedMiniMothFactory;
	
	/// <summary>
	/// A fraction of max health. With 0.2, every fifth of health lost sets off one injured
	/// reaction.
	/// </summary>
	public float injuredPhaseThreshold = 0.2f;
	
	public MechaMothSpawnMetaData MySpawnMetaData { get { return spawnMetaData as MechaMothSpawnMetaData; } }
	
	protected List<NPCController> spawnedBots = new List<NPCController>();

	public override void Init()
	{
		base.Init();
		
		
		
		// Without metadata, Init leaves the damage counter as it was.
		if (MySpawnMetaData == null)
			return;
		
		ResetInjuredDamageCounter();
	}
	
	protected override void Update()
	{
		base.Update();
	}
	
	protected override void OnHealthChanged(int delta, int newValue, int maxValue)
	{
		base.OnHealthChanged(delta, newValue, maxValue);

		if (delta < 0)
		{
			// Example: with maxValue 1000, a hit of 100 adds 0.1, so a second such hit brings the
			// counter to the default 0.2.
			float damagePercentage = (float)(-delta) / (float)maxValue;
			damagePercentageCounter += damagePercentage;
			
			if (damagePercentageCounter >= injuredPhaseThreshold)
			{
				// The counter is set to zero rather than lowered by the threshold, so a hit of 300
				// out of 1000 sets off only one reaction and the extra 0.1 is lost.
				damagePercentageCounter = 0.0f;
				
				for (int i = 0; i < weaponSlots.Length; i++)
				{
					if (weaponSlots[i] != null)
						weaponSlots[i].Interrupt();
				}
				
				MovementState = NPCMovementState.IDLE;
				ClearVelocity();
				
				// Turning the tree off and on again restarts it, so the boss drops whatever task
				// it was running.
				behaviorTree.DisableBehavior();
				behaviorTree.EnableBehavior();
				
				if (!IsDead && animController != null) 
				{
					animController.CrossFade("InjuredReact", 0.1f);				
				}
				
				
				// NOTE: hard-coding the phase to not worry about a bunch
				// of flags for the injured state
				CurrentPhase = 5;
				
				// turn off the winds
				if ( MySpawnMetaData != null && MySpawnMetaData.leftPhysicsVolume.isActivated )
				{
					MySpawnMetaData.leftPhysicsVolume.Deactivate();
				}
				if ( MySpawnMetaData != null && MySpawnMetaData.rightPhysicsVolume.isActivated )
				{
					MySpawnMetaData.rightPhysicsVolume.Deactivate();
				}
			}
		}
	}
	
	protected override void Died()
	{
		// The wind volumes are shut off on death as well as on an injured reaction.
		base.Died();
		
		// turn off the winds
		if ( MySpawnMetaData != null && MySpawnMetaData.leftPhysicsVolume.isActivated )
		{
			MySpawnMetaData.leftPhysicsVolume.Deactivate();
		}
		if ( MySpawnMetaData != null && MySpawnMetaData.rightPhysicsVolume.isActivated )
		{
			MySpawnMetaData.rightPhysicsVolume.Deactivate();
		}
	}
	
	/// <summary>
	/// After this, the next injured reaction needs a full threshold of fresh damage.
	/// </summary>
	public void ResetInjuredDamageCounter()
	{
		damagePercentageCounter = 0.0f;
	}
	
	// choose the 2 points so that:
	//
	//  start point 1 	 end point  1
	//                \ /
	//                 X
	//                / \
	//  start point 2   end point  2
	//
	// The intermediate location is the first start point raised to the flyOff height
	//
	public void GetChargeLocations(SharedVector3 chargeStart1, SharedVector3 chargeEnd1, SharedVector3 chargeStart2, SharedVector3 chargeEnd2, SharedVector3 flyOffLocation, SharedVector3 intermediateLocation)
	{
		// Without metadata, all six shared variables keep their old values.
		if (MySpawnMetaData == null)
			return;
		
		// Random.Range with ints excludes the max, so this gives 0 to 3. Each case pairs a charge
		// along one row with a charge back along the other row in the opposite direction. For
		// example, case 0 goes from upper left to upper right, then from lower right to lower
		// left.
		int initialSelection = UnityEngine.Random.Range(0, 4);
		
		switch(initialSelection)
		{
		case 0:
			chargeStart1.Value = MySpawnMetaData.chargePointUpperLeft.transform.position;
			chargeEnd1.Value = MySpawnMetaData.chargePointUpperRight.transform.position;
			chargeStart2.Value = MySpawnMetaData.chargePointLowerRight.transform.position;
			chargeEnd2.Value = MySpawnMetaData.chargePointLowerLeft.transform.position;
			
			break;
			
		case 1:
			chargeStart1.Value = MySpawnMetaData.chargePointUpperRight.transform.position;
			chargeEnd1.Value = MySpawnMetaData.chargePointUpperLeft.transform.position;
			chargeStart2.Value = MySpawnMetaData.chargePointLowerLeft.transform.position;
			chargeEnd2.Value = MySpawnMetaData.chargePointLowerRight.transform.position;
			
			break;
			
		case 2:
			chargeStart1.Value = MySpawnMetaData.chargePointLowerLeft.transform.position;
			chargeEnd1.Value = MySpawnMetaData.chargePointLowerRight.transform.position;
			chargeStart2.Value = MySpawnMetaData.chargePointUpperRight.transform.position;
			chargeEnd2.Value = MySpawnMetaData.chargePointUpperLeft.transform.position;
			
			break;
			
		case 3:
		default:
			chargeStart1.Value = MySpawnMetaData.chargePointLowerRight.transform.position;
			chargeEnd1.Value = MySpawnMetaData.chargePointLowerLeft.transform.position;
			chargeStart2.Value = MySpawnMetaData.chargePointUpperLeft.transform.position;
			chargeEnd2.Value = MySpawnMetaData.chargePointUpperRight.transform.position;
			
			break;
		}
		
		// This must run first, because the intermediate point takes its height from the fly-off
		// location.
		GetFlyOffLocation(flyOffLocation);
		intermediateLocation.Value = new Vector3(chargeStart1.Value.x, flyOffLocation.Value.y, chargeStart1.Value.z);
	}
	
	public void GetIdleLocation(SharedVector3 idleLocation)
	{
		if (MySpawnMetaData == null)
			return;
		
		idleLocation.Value = MySpawnMetaData.idlePoint.AcquireNewTargetPosition();
	}
	
	public void GetProjectileLocations(SharedVector3 moveToLocation, SharedVector3 aimToLocation)
	{
		if (MySpawnMetaData == null)
			return;
		
		// Any index into projectilePoints can be chosen, so the array must not be empty. The aim
		// target is always the centre point.
		moveToLocation.Value = MySpawnMetaData.projectilePoints[UnityEngine.Random.Range(0, MySpawnMetaData.projectilePoints.Length)].AcquireNewTargetPosition();
		aimToLocation.Value = MySpawnMetaData.centerAimTarget.AcquireNewTargetPosition();
	}
	
	public void AimProjectileWeapon(SharedVector3 aimToLocation)
	{
		if (MySpawnMetaData == null)
			return;
		
		if (projectileWeaponAimParent != null)
		{
			Vector3 aimDelta = (aimToLocation.Value - projectileWeaponAimParent.position).normalized;
			Quaternion lookRotation = Quaternion.LookRotation(aimDelta);				
			// Slerp clamps t to 1, so this large value makes the aim parent snap straight to the
			// look rotation.
			projectileWeaponAimParent.rotation = Quaternion.Slerp(projectileWeaponAimParent.rotation, lookRotation, 1000000.0f);				
		}
	}
	
	public void GetWindLocations(SharedVector3 moveToLocation, SharedVector3 aimToLocation, SharedGameObject physicsVolume)
	{
		if (MySpawnMetaData == null)
			return;
		
		aimToLocation.Value = MySpawnMetaData.centerAimTarget.AcquireNewTargetPosition();
		
		// Range(0, 2) gives 0 or 1, a coin flip between the two upper wind points.
		if (UnityEngine.Random.Range(0, 2) == 0)
		{
			moveToLocation.Value = MySpawnMetaData.windPointUpperLeft.AcquireNewTargetPosition();
			physicsVolume.Value = MySpawnMetaData.rightPhysicsVolume.gameObject;	// gameobject to the right activates the left physics volume
		}
		else
		{
			moveToLocation.Value = MySpawnMetaData.windPointUpperRight.AcquireNewTargetPosition();
			physicsVolume.Value = MySpawnMetaData.leftPhysicsVolume.gameObject;		// gameobject to the left activates the right physics volume
		}
	}
	
	public void GetBeamLocation(SharedVector3 moveToLocation)
	{
		if (MySpawnMetaData == null)
			return;
		
		moveToLocation.Value = MySpawnMetaData.beamPoint.AcquireNewTargetPosition();
	}
	
	public void GetFlyOffLocation(SharedVector3 moveToLocation)
	{
		if (MySpawnMetaData == null)
			return;
		
		// The call is made for its side effect of updating TargetPosition. Only its height is
		// used, and the moth keeps its current x and z, so the move is straight up.
		MySpawnMetaData.flyOffPoint.AcquireNewTargetPosition();
		moveToLocation.Value = new Vector3(transform.position.x, MySpawnMetaData.flyOffPoint.TargetPosition.y, transform.position.z);
	}
	
	public void GetReturnLocations(SharedVector3 returnLocation1, SharedVector3 returnLocation2, SharedVector3 returnLocation3)
	{
		// Builds a three-step path: straight up to fly-off height, across at that height to above
		// the idle point, then down to it. This method expects MySpawnMetaData to be set.
		MySpawnMetaData.flyOffPoint.AcquireNewTargetPosition();
		MySpawnMetaData.idlePoint.AcquireNewTargetPosition();
		
		returnLocation1.Value = new Vector3(transform.position.x, MySpawnMetaData.flyOffPoint.TargetPosition.y, transform.position.z);
		returnLocation2.Value = new Vector3(MySpawnMetaData.idlePoint.TargetPosition.x, MySpawnMetaData.flyOffPoint.TargetPosition.y, MySpawnMetaData.idlePoint.TargetPosition.z);
		returnLocation3.Value = MySpawnMetaData.idlePoint.TargetPosition;
	}
	
	public void GetPoisonLocations(SharedVector3 poisonStart, SharedVector3 poisonEnd)
	{
		// A coin flip picks the direction of the poison pass between the two upper points.
		if (Random.Range(0, 2) == 0)
		{
			poisonStart.Value = MySpawnMetaData.poisonPointUpperLeft.AcquireNewTargetPosition();
			poisonEnd.Value = MySpawnMetaData.poisonPointUpperRight.AcquireNewTargetPosition();
		}
		else
		{
			poisonStart.Value = MySpawnMetaData.poisonPointUpperRight.AcquireNewTargetPosition();
			poisonEnd.Value = MySpawnMetaData.poisonPointUpperLeft.AcquireNewTargetPosition();
		}
	}
	
	public void SelectMiniMothToSpawn()
	{
		// The factories alternate: the first call picks energized, and after that each call
		// switches between poison and energized.
		if (selectedMiniMothFactory == null || selectedMiniMothFactory == MySpawnMetaData.poisonMiniMothFactory)
		{
			selectedMiniMothFactory = MySpawnMetaData.energizedMiniMothFactory;
		}
		else
		{
			selectedMiniMothFactory = MySpawnMetaData.poisonMiniMothFactory;
		}
	}
	
	public void SpawnMiniMoth()
	{
		if (selectedMiniMothFactory != null)
		{
			// MiniMothSpawned is passed as the callback that receives the spawned transform.
			// Nothing is spawned until a factory has been selected.
			selectedMiniMothFactory.RequestSpawn(MiniMothSpawned);
		}
	}
	
	void MiniMothSpawned(Transform spawned)
	{
		if (miniMothSpawnLocation != null)
		{
			// Without a spawn location, the placement, the kill flag and the death subscription
			// are all skipped.
			spawned.position = CameraVolumeController.GetAdjustedPosition(miniMothSpawnLocation.position, this.CameraVolumeController.CurrentCameraVolume);
			spawned.rotation = selectedMiniMothFactory.transform.rotation;
			
			NPCController bot = spawned.GetComponent<NPCController>();
			
			if (bot != null) 
			{ 					
				// The moth does not count as a kill while it is alive. RestoreBotCountAsKill sets
				// the flag back after the moth dies.
				bot.countsAsBotKill = false; 
				
				// to avoid repeatedly adding and removing these events, we're going to remove the event and then immediately re-add it
				bot.onDied -= OnBotDied;
				bot.onDied += OnBotDied;
			}
		}
	}
	
	void OnBotDied(EntityController controller)
	{
		NPCController bot = controller as NPCController;
		
		if (bot != null)
		{
			if (GameManager.Instance != null)
			{
				// Running the coroutine on GameManager ties it to that object, so it is not
				// stopped if this boss is disabled. Without a GameManager, the flag stays false.
				GameManager.Instance.StartCoroutine(RestoreBotCountAsKill(bot));
			}
			
			// Unsubscribing means the handler fires once per spawn. MiniMothSpawned adds it again
			// on the next spawn.
			bot.onDied -= OnBotDied;
		}
	}
	
	IEnumerator RestoreBotCountAsKill(NPCController bot)
	{
		// WaitForSeconds uses scaled time, so the flag stays false through the moment of death.
		yield return new WaitForSeconds(0.1f);
		
		if (bot != null)
		{
			bot.countsAsBotKill = true;
		}
	}
	
	public void GetWanderLocation(SharedVector3 moveToLocation)
	{
		if (MySpawnMetaData == null)
			return;
		
		// The same pattern as the fly-off point: acquire a new target, then read TargetPosition.
		MySpawnMetaData.spawnWanderArea.AcquireNewTargetPosition();
		moveToLocation.Value = MySpawnMetaData.spawnWanderArea.TargetPosition;
	}
	
	
}
