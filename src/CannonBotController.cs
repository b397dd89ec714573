/*
 * Controls a bot that travels between pairs of cannon bases. nodeSetIndex picks the current
 * start/end pair from CannonBotSpawnMetaData.baseNodes, and each location is that base's cannon
 * anchor, or the bot's own position when there is none. DoLaunch is polled: the first call starts
 * a coroutine that plays the start base's launch animation, enables the child trigger and spawns
 * effects; a later call returns true once it has finished. DoCatch plays the end base's catch and
 * disables the trigger. Stun freezes movement and swaps posture, and the earlier posture is
 * restored when stun ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class CannonBotController : NPCController
{
	/// <summary>
	/// Animator hash of the launch state that ProcessLaunching waits on.
	/// </summary>
	private static int launchState = Animator.StringToHash("Base.Launch");
	
	public VfxManager launchFxPrefab;
	public VfxManager catchFxPrefab;
	public float launchAnimTimeOut = 0.25f;
	
	/// <summary>
	/// These two flags form the launch handshake between DoLaunch and ProcessLaunching.
	/// IsReadyToDisable also reads them.
	/// </summary>
	protected bool launchingStarted = false;
	protected bool launchingFinished = false;
	protected int nodeSetIndex = 0;
	protected bool loopNodes = false;
	protected CharacterPosture preStunPosture;
	
	public CannonBotSpawnMetaData MySpawnMetaData
	{
		get{ return spawnMetaData as CannonBotSpawnMetaData; }
	}
	
	public bool IsNodeSetIndexValid
	{
		// The index only counts up from 0 or is reset to 0, so only the upper bound is checked.
		get{ return (MySpawnMetaData != null && nodeSetIndex < MySpawnMetaData.baseNodes.Length); }
	}
	
	public override float DeltaMovementTime
	{
		get
		{
			// While the stun counter is positive, movement time is 0, so the bot stops in place.
			if(Stats != null && Stats.stunCounter.IntValue > 0)
			{
				return 0;
			}
			
			return base.DeltaMovementTime;
		}
	}
	
	public override void Init()
	{
		base.Init();

		// Without cannon metadata, Init leaves the index and position untouched.
		if(MySpawnMetaData == null)
		{
			return;
		}
		
		nodeSetIndex = 0;
		
		// Get spawn position
		transform.position = GetCurrentStartLocation();
	}
	
	protected override void EnableAI()
	{
		base.EnableAI();
		// Re-enabling snaps the bot back to the current pair's start anchor and clears the flags,
		// so the next DoLaunch starts a fresh launch.
		transform.position = GetCurrentStartLocation();
		launchingStarted = launchingFinished = false;
	}
	
	protected override void ResetRuntime()
	{
		base.ResetRuntime();
		
		launchingStarted = launchingFinished = false;
	}

	public void GetFireToLocation(SharedVector3 fireToLocation)
	{
		if(IsNodeSetIndexValid)
		{
			fireToLocation.Value = GetCurrentEndLocation();
		}
		else
		{
			fireToLocation.Value = transform.position;
		}
	}
	
	public bool GetNextStartLocation(SharedVector3 startLocation)
	{
		// Advances first. When no valid pair is left, startLocation becomes the bot's own position
		// and the result is false.
		if(GoToNextNodeSetIndex())
		{
			startLocation.Value = GetCurrentStartLocation();
			return true;
		}
		
		startLocation.Value = transform.position;
		return false;
	}
	
	public CannonBotBaseController GetCurrentStartBase()
	{
		if(IsNodeSetIndexValid)
		{
			CannonBotBaseController baseController = MySpawnMetaData.GetBaseAtNavPoint(MySpawnMetaData.baseNodes[nodeSetIndex].start);
			if(baseController != null)
			{
				return baseController;
			}
		}
		
		return null;
	}

	public CannonBotBaseController GetCurrentEndBase()
	{
		if(IsNodeSetIndexValid)
		{
			CannonBotBaseController baseController = MySpawnMetaData.GetBaseAtNavPoint(MySpawnMetaData.baseNodes[nodeSetIndex].end);
			if(baseController != null)
			{
				return baseController;
			}
		}
		
		return null;
	}
	
	public Vector3 GetCurrentStartLocation()
	{
		CannonBotBaseController baseController = GetCurrentStartBase();
		if(baseController != null && baseController.cannonAnchor != null)
		{
			return baseController.cannonAnchor.transform.position;
		}
		
		return transform.position;
	}
	
	public Vector3 GetCurrentEndLocation()
	{
		CannonBotBaseController baseController = GetCurrentEndBase();
		if(baseController != null && baseController.cannonAnchor != null)
		{
			return baseController.cannonAnchor.transform.position;
		}
		
		return transform.position;
	}
	
	public override void ApplySpawnParams (List<BotSpawnParam> spawnParams)
	{
		// LoopNodes defaults to false and is read before the base class applies the rest.
		loopNodes = BotSpawnParam.FindSpawnParam("LoopNodes", false, spawnParams);
		
		base.ApplySpawnParams (spawnParams);
	}
	
	public bool GoToNextNodeSetIndex()
	{
		// Example with 3 pairs at index 2: the index becomes 3. With looping it wraps to 0 and
		// returns true; without looping it stays 3 and returns false.
		nodeSetIndex++;
		if(loopNodes && nodeSetIndex >= MySpawnMetaData.baseNodes.Length)
		{
			nodeSetIndex = 0;
		}
		
		return IsNodeSetIndexValid;
	}
	
	/// <summary>
	/// Call once per tick. Before launching it starts the coroutine and returns false. While the
	/// launch runs it returns false. After the launch it clears both flags and returns true once.
	/// </summary>
	public bool DoLaunch()
	{
		if(launchingStarted == false)
		{
			StartCoroutine(ProcessLaunching());
		}
		else if(launchingFinished == true)
		{
			launchingStarted = launchingFinished = false;
			return true;
		}
		
		return false;
	}

	protected IEnumerator ProcessLaunching()
	{
		// Set at once so that polls during the animation wait do not start a second coroutine.
		launchingStarted = true;
		
		CannonBotBaseController startBase = GetCurrentStartBase();
		if(startBase != null)
		{
			startBase.AnimController.SetTrigger("Launch");
			// Yields until WaitForAnimatorState finishes for launchState on the base's animator,
			// with launchAnimTimeOut passed in.
			yield return StartCoroutine(WaitForAnimatorState(startBase.AnimController, launchState, launchAnimTimeOut));
		}
		
		// The child TriggerState is on only between launch and DoCatch.
		TriggerState triggerState = GetComponentInChildren<TriggerState>();
		if(triggerState != null)
		{
			triggerState.triggerEnabled = true;
		}
		
		if(launchFxPrefab != null && startBase != null)
		{
			Transform fxSpawn = FxPool.SpawnWithParent(launchFxPrefab.transform, startBase.transform);
			VfxManager launchEffect = fxSpawn.GetComponent<VfxManager>();
			launchEffect.StartFx(0, startBase.transform, FxPool);
		}
		
		launchingFinished = true;
	}
	
	public void DoCatch()
	{
		CannonBotBaseController endBase = GetCurrentEndBase();
		if(endBase != null)
		{
			endBase.AnimController.SetTrigger("Catch");
		}
		
		if(catchFxPrefab != null && endBase != null)
		{
			Transform fxSpawn = FxPool.SpawnWithParent(catchFxPrefab.transform, endBase.transform);
			VfxManager catchEffect = fxSpawn.GetComponent<VfxManager>();
			catchEffect.StartFx(0, endBase.transform, FxPool);
		}
		
		TriggerState triggerState = GetComponentInChildren<TriggerState>();
		if(triggerState != null)
		{
			triggerState.triggerEnabled = false;
		}
	}

	protected override void OnStunChanged (int delta, int newValue, int maxValue)
	{
		if(isAIEnabled && behaviorTree != null)
		{
			// When stun drops to 0 or below, the posture saved on the first stun is restored.
			if(newValue <= 0)
			{
				TransitionToPosture(preStunPosture);
			}
			else
			{
				// Saved only when not already stunned, so stacked stuns keep the original posture.
				if(Posture != CharacterPosture.STUNNED)
				{
					preStunPosture = Posture;
				}
				TransitionToPosture(CharacterPosture.STUNNED);
				
				if(animController != null)
				{
					animController.SetTrigger("Stunned");
				}
			}
		}
	}
	
	protected override bool IsReadyToDisable ()
	{
		// The bot cannot be disabled during an unfinished launch or while its movement state is
		// not INACTIVE.
		if((launchingStarted == true && launchingFinished == false) || MovementState != MovementStates.INACTIVE)
		{
			return false;
		}
		
		return base.IsReadyToDisable();
	}
}
