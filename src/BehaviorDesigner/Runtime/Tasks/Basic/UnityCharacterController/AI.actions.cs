/*
 * Behavior Designer action tasks that act on an NPC through the npcController supplied by
 * NPCAction. Each NPCAction task first runs base.OnUpdate and returns that status unchanged unless
 * it is Success; only then does it act. Setter tasks change a controller value or call a
 * controller method and finish with Success in the same tick. Waiting tasks return Running until a
 * posture, animator state, weapon or timer condition holds, and two of them give up with Success
 * after a timeout. TriggerActivatable derives from Action instead and works on any GameObject
 * holding an Activatable component.
 */
using UnityEngine;
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	/// <summary>
	/// Selects a combat target. Returns success if a target was acquired.
	/// </summary>
	[TaskCategory("NPCController")]
	[TaskDescription("Selects a Combat Target. Returns Success if target acquired.")]
	public class SelectCombatTarget : NPCAction
	{
		[Tooltip("Whether target needs to be directly visible via ray cast")]
		public SharedBool requireLineOfSight;
		[Tooltip("Whether target needs to be directly visible via ray cast when within aggro range")]
		public SharedBool aggroRequireLineOfSight;
		[Tooltip("Type of target to acquire: FRIENDS, ENEMIES, or FRIENDS_AND_ENEMIES")]
		public StatBase.TargetType targetType = StatBase.TargetType.ENEMIES;
		
		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;

			// The controller does the search using the chosen target type and the two
			// line-of-sight flags; the task only maps its bool to Success or Failure.
			var foundTarget = npcController.SelectCombatTarget(targetType, requireLineOfSight.Value, aggroRequireLineOfSight.Value);
			return foundTarget ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
	
	/// <summary>
	/// Sets the gravity mult add mod.
	/// </summary>
	[TaskCategory("NPCController")]
	[TaskDescription("Sets NPCs Gravity Mult Mod. Returns Success.")]
	public class SetGravityMultAdd : NPCAction
	{
		public SharedFloat gravityMultAdd;
		
		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;
			
			npcController.GravityMultAdd = gravityMultAdd.Value;
			return TaskStatus.Success;
		}
	}
	
	/// <summary>
	/// Sets the velocity of the npc controller
	/// </summary>
	[TaskCategory("NPCController")]
	[TaskDescription("Sets the velocity of an npc controller.")]
	public class SetNPCVelocity : NPCAction
	{
		[Tooltip("The velocity to add")]
		public SharedVector2 velocity;
		
		/// <summary>
		/// The velocity is applied once when the task starts, not on every tick; OnUpdate only
		/// passes the base status through.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();
			npcController.Velocity = velocity.Value;
		}
		
		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;
			
			return TaskStatus.Success;
		}
	}

	[TaskCategory("NPCController")]
	[TaskDescription("Sets NPCs phase. Returns Success.")]
	public class SetPhase : NPCAction
	{
		public SharedInt phase;
		
		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;
			
			npcController.CurrentPhase = phase.Value;
			return TaskStatus.Success;
		}
	}
	
	/// <summary>
	/// Sets the NPC's posture.
	/// </summary>
	[TaskCategory("NPCController")]
	[TaskDescription("Sets NPCs posture(which may not take effect immediately). Returns Success.")]
	public class SetPosture : NPCAction
	{
		public CharacterPosture posture;
		
		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;

			// Success is returned on the call itself, without waiting for Posture to change.
			npcController.SetPosture(posture);
			return TaskStatus.Success;
		}
	}
	
	/// <summary>
	/// Resets the damage counter for this NPC.
	/// </summary>
	[TaskCategory("NPCController")]
	[TaskDescription("Resets the damage counter for this NPC.")]
	public class StartDamageCounter : NPCAction
	{		
		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;
			
			npcController.ResetDamageCounter();
			return TaskStatus.Success;
		}
	}
	
	/// <summary>
	/// Starts/restarts a custom timer.
	/// </summary>
	[TaskCategory("NPCController")]
	[TaskDescription("Resets the damage counter for this NPC.")]
	public class StartTimer : NPCAction
	{
		[Tooltip("The timer index to start")]
		public SharedInt timerIndex;
		[Tooltip("Whether the timer should resume or reset first")]
		public SharedBool reset;
		[Tooltip("Whether the timer should use unscaled time")]
		public SharedBool unscaled;

		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;
			
			// The three shared values are passed straight to the controller, which owns the
			// timers.
			npcController.StartTimer(timerIndex.Value, reset.Value, unscaled.Value);
			return TaskStatus.Success;
		}
	}

	/// <summary>
	/// Stops the bot. Returns running until its movement state is stopped, unless successAlways is set.
	/// </summary>
	[TaskCategory("NPCController")]
	[TaskDescription("Reduces the velocity of the bot")]
	public class Stop : NPCAction
	{
		[Tooltip("Should return Success immediately instead of Running until fully stopped")]
		public SharedBool successAlways;
		/// <summary>
		/// Makes sure npcController.Stop is issued only once per run instead of on every tick. It
		/// is cleared in OnStart and when STOPPED is observed.
		/// </summary>
		protected bool stopStarted;
		
		public override void OnStart()
		{
			stopStarted = false;
			base.OnStart();
		}
		
		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;
			
			if(!stopStarted)
			{
				stopStarted = true;
				npcController.Stop();
			}

			bool stateIsStopped = false;
			if(npcController.MovementState == MovementStates.STOPPED)
			{
				stopStarted = false;
				stateIsStopped = true;
			}
			
			// If successAlways is false and the bot is still moving, the task returns Running. If
			// successAlways is true, the task returns Success on the first tick, right after Stop
			// is issued.
			return !successAlways.Value && stateIsStopped == false ? TaskStatus.Running : TaskStatus.Success;
		}

		public override void OnReset()
		{
		}
	}
	
	/// <summary>
	/// Stops a specified weapon in fire state from firing
	/// </summary>
	[TaskCategory("NPCController")]
	[TaskDescription("Stops a weapon from firing on a specified slot.")]
	public class StopFire : NPCAction
	{
		[Tooltip("Slot of weapon")]
		public SharedInt slot;
		[Tooltip("Should the weapon be interrupted?")]
		public SharedBool interrupt = false;

		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;

			// With interrupt set, the weapon in the slot is interrupted directly, after checking
			// the slot's upper bound and that the weapon is not null. Otherwise the controller's
			// StopWeapon handles the slot.
			if(interrupt.Value)
			{
				if(slot.Value < npcController.weaponSlots.Length && npcController.weaponSlots[slot.Value] != null)
					npcController.weaponSlots[slot.Value].Interrupt(true);
			}
			else
			{
				npcController.StopWeapon(slot.Value);
			}
			
			// Stays Running while the weapon in the slot is still trying to fire. An out-of-range
			// slot or an empty slot gives Success.
			if(slot.Value >= 0 && slot.Value < npcController.weaponSlots.Length && npcController.weaponSlots[slot.Value] != null && npcController.weaponSlots[slot.Value].IsTryingToFire)
				return TaskStatus.Running;
			
			return TaskStatus.Success;
		}
	}

	/// <summary>
	/// Stops/Resets a custom timer.
	/// </summary>
	[TaskCategory("NPCController")]
	[TaskDescription("Resets the damage counter for this NPC.")]
	public class StopTimer : NPCAction
	{
		[Tooltip("The timer index to stop/reset")]
		public SharedInt timerIndex;
		[Tooltip("Whether the timer should pause or fully stop and reset")]
		public SharedBool reset;
		
		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;
			
			npcController.StopTimer(timerIndex.Value, reset.Value);
			return TaskStatus.Success;
		}
	}

	/// <summary>
	/// Waits until the target posture has been reached.
	/// </summary>
	[TaskCategory("NPCController")]
	[TaskDescription("Waits for Target Posture to be finished")]
	public class TargetPostureFinished : NPCAction
	{
		public CharacterPosture posture;
		
		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;
			
			// Waits only while the controller is heading toward this posture and has not reached
			// it. If the target posture is a different one, the task returns Success at once.
			if(npcController.TargetPosture == posture && npcController.Posture != posture)
				return TaskStatus.Running;
			
			return TaskStatus.Success;
		}
	}
	
	/// <summary>
	/// Sets an activatable's active state.
	/// </summary>
	[TaskCategory("GameObject")]
	[TaskDescription("Triggers an activatable game object")]
	public class TriggerActivatable : Action
	{
		public SharedGameObject activatableGameOjbect;
		public SharedBool activate = true;
		
		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;
			
			// The ! test relies on Unity's object truth check, so a missing or destroyed
			// GameObject is treated as null. A missing GameObject or a missing Activatable
			// component gives Failure.
			Activatable activatable = !activatableGameOjbect.Value ? null : activatableGameOjbect.Value.GetComponent<Activatable>();
			if(activatable != null)
			{
				if(activate.Value == true)
					activatable.Activate();
				else
					activatable.Deactivate();
			}
			
			return activatable != null ? TaskStatus.Success : TaskStatus.Failure;
		}
	}

	/// <summary>
	/// Waits for the animator to reach a specified state.  Has a time out as a safety.
	/// </summary>
	[TaskCategory("NPCController")]
	[TaskDescription("Waits for a animator state to be active.")]
	public class WaitForAnimatorState : NPCAction
	{
		public SharedString state = string.Empty;
		public SharedInt layerIndex = 0;
		public SharedFloat timeout = 10f;
		public SharedBool invertedCheck = false;

		protected int stateHash;
		protected float timer;

		public override void OnStart()
		{
			base.OnStart();
			
			timer = 0f;
			// The hash is compared against fullPathHash, so the state name must include its layer
			// path, for example "Base Layer.Attack".
			stateHash = Animator.StringToHash(state.Value);
		}

		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;
			
			// The timeout is checked before the timer advances, so with timeout 10 the task
			// returns Success on the first tick after more than 10 seconds have accumulated.
			// OnStart zeroes the timer for each run.
			if(timer > timeout.Value)
				return TaskStatus.Success;

			timer += Time.deltaTime;
			// Without an animController, no state is checked and the task falls through to Success
			// immediately.
			if (npcController.animController != null)
			{
				var info = npcController.animController.GetCurrentAnimatorStateInfo(layerIndex.Value);
				if (!invertedCheck.Value)
				{
					if (info.fullPathHash != stateHash)
						return TaskStatus.Running;
				}
				else
				{
					if (info.fullPathHash == stateHash)
						return TaskStatus.Running;
				}
			}
			timer = 0f;
			return TaskStatus.Success;
		}
	}
	
	/// <summary>
	/// Waits for a posture to be true.  Has a time out as a safety.
	/// </summary>
	[TaskCategory("NPCController")]
	[TaskDescription("Waits for a posture to be true.")]
	public class WaitForPosture : NPCAction
	{
		public CharacterPosture posture;
		public bool invertedCheck = false;
		/// <summary>
		/// These are plain fields set in the inspector rather than shared variables, so a behavior
		/// tree cannot change them at runtime.
		/// </summary>
		public float timeout = 10f;
		protected float timer;

		public override void OnStart()
		{
			base.OnStart();
			timer = 0f;
		}

		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;
			
			// The timer is zeroed on start and when the posture condition is met, so its value
			// does not carry over between runs.
			if(timer > timeout)
				return TaskStatus.Success;

			timer += Time.deltaTime;
			
			// With invertedCheck set, the task waits for the posture to be left rather than
			// reached.
			if(!invertedCheck)
			{
				if(npcController.Posture != posture)
					return TaskStatus.Running;
			}
			else
			{
				if(npcController.Posture == posture)
					return TaskStatus.Running;
			}
			
			timer = 0f;
			return TaskStatus.Success;
		}
	}
	
	/// <summary>
	/// Waits until a custom timer reaches the specified value.
	/// </summary>
	[TaskCategory("NPCController")]
	[TaskDescription("Waits for a Timer to be greater than the specified value.")]
	public class WaitForTimer : NPCAction
	{
		[Tooltip("The timer index to wait for")]
		public SharedInt timerIndex;
		[Tooltip("The timer value to wait for")]
		public SharedFloat value;
		
		public override TaskStatus OnUpdate()
		{
			TaskStatus baseResult = base.OnUpdate();
			if(baseResult != TaskStatus.Success)
				return baseResult;
			
			// There is no timeout, so the task stays Running until the controller's timer reaches
			// the value.
			return npcController.TimerValue(timerIndex.Value) >= value.Value ? TaskStatus.Success : TaskStatus.Running;
		}
	}
}
