/*
 * Behavior-tree action tasks for the DarkJet boss. The abstract base runs the NPCAction update
 * first and only on Success casts the controller to DarkJetController and calls ExecuteAction.
 * Each subclass either picks a point from the boss's spawn metadata and writes it into a shared
 * Vector3, or passes a call through to the controller. Subclasses return Inactive, which the base
 * turns into Success, so each task finishes in one update.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	[TaskCategory("NPCController/DarkJet")]
	public abstract class DarkJetBossAction : NPCAction 
	{
		/// <summary>
		/// Returning Inactive makes OnUpdate report Success; any other status is passed straight
		/// back to the tree.
		/// </summary>
		public abstract TaskStatus ExecuteAction(DarkJetController darkJet);
		
		public override TaskStatus OnUpdate ()
		{
			TaskStatus baseStatus = base.OnUpdate ();
			// A non-Success base status, such as Running or Failure, is returned as is, and
			// ExecuteAction is not called.
			if(baseStatus != TaskStatus.Success)
			{
				return baseStatus;
			}
			
			TaskStatus actionStatus = TaskStatus.Inactive;
			
			DarkJetController darkJet = npcController as DarkJetController;
			// If the controller is not a DarkJetController or has no DarkJet metadata,
			// actionStatus stays Inactive and the task reports Success without doing anything.
			if(darkJet != null && darkJet.MySpawnMetaData != null)
			{
				actionStatus = ExecuteAction(darkJet);
			}
			
			if(actionStatus != TaskStatus.Inactive)
			{
				return actionStatus;
			}
			
			return TaskStatus.Success;
		}
	}
	
	[TaskCategory("NPCController")]
	public class DarkJetGetSuperDashTarget : DarkJetBossAction
	{
		public SharedVector3 location;
		
		public override TaskStatus ExecuteAction (DarkJetController darkJet)
		{
			// The shared variable itself is passed, so the controller writes the target into it.
			darkJet.GetSuperDashTarget(location);

			return TaskStatus.Inactive;
		}
	}
	
	[TaskCategory("NPCController/DarkJet")]
	public class DarkJetGetIdleLocation : DarkJetBossAction
	{
		public SharedVector3 location;
		
		public override TaskStatus ExecuteAction (DarkJetController darkJet)
		{
			// Draws up to 10 points and keeps the first one at least 3 units (squared 9) from the
			// current position. If all 10 are closer, the tenth draw is kept anyway: maxCount hits
			// 0 after it and the loop breaks.
			int maxCount = 10;
			do 
			{
				location.Value = darkJet.MySpawnMetaData.idleArea.AcquireNewTargetPosition();
				maxCount--;
				if(maxCount <= 0)
				{
					break;
				}
			} 
			while((location.Value - transform.position).sqrMagnitude < (3f * 3f));

			return TaskStatus.Inactive;
		}
	}
	
	[TaskCategory("NPCController/DarkJet")]
	public class DarkJetSetFacingPoint : DarkJetBossAction
	{
		public SharedVector3 facingPoint;
		
		public override TaskStatus ExecuteAction (DarkJetController darkJet)
		{
			darkJet.SetFacingPoint(facingPoint.Value);

			return TaskStatus.Inactive;
		}
	}
	
	[TaskCategory("NPCController/DarkJet")]
	public class DarkJetClearFacingPoint : DarkJetBossAction
	{
		public SharedVector3 facingPoint;
		
		public override TaskStatus ExecuteAction (DarkJetController darkJet)
		{
			darkJet.ClearFacingPoint();

			return TaskStatus.Inactive;
		}
	}
	
	[TaskCategory("NPCController/DarkJet")]
	public class DarkJetGetDashFlurryStartGround : DarkJetBossAction
	{
		public SharedInt index;
		public SharedVector3 location;
		
		public override TaskStatus ExecuteAction (DarkJetController darkJet)
		{
			// index.Value must lie inside dashFlurryStartGroundPoints, or the array access throws.
			location.Value = darkJet.MySpawnMetaData.dashFlurryStartGroundPoints[index.Value].AcquireNewTargetPosition();
			
			return TaskStatus.Inactive;
		}
	}
	
	[TaskCategory("NPCController/DarkJet")]
	public class DarkJetGetDashFlurryStartAir : DarkJetBossAction
	{
		public SharedInt index;
		public SharedVector3 location;
		
		public override TaskStatus ExecuteAction (DarkJetController darkJet)
		{
			location.Value = darkJet.MySpawnMetaData.dashFlurryStartAirPoints[index.Value].AcquireNewTargetPosition();
			
			return TaskStatus.Inactive;
		}
	}
	
	[TaskCategory("NPCController/DarkJet")]
	public class DarkJetGetDashFlurryEnd : DarkJetBossAction
	{
		public SharedInt index;
		public SharedVector3 location;
		
		public override TaskStatus ExecuteAction (DarkJetController darkJet)
		{
			location.Value = darkJet.MySpawnMetaData.dashFlurryEndPoints[index.Value].AcquireNewTargetPosition();
			// Besides filling the shared variable, the end point is given to the controller as its
			// dash target.
			darkJet.SetDashTarget(location.Value);
			
			return TaskStatus.Inactive;
		}
	}
	
	[TaskCategory("NPCController/DarkJet")]
	public class DarkJetSetGetDashFlurryPoint : DarkJetBossAction
	{
		public SharedVector3 location;
		
		public override TaskStatus ExecuteAction (DarkJetController darkJet)
		{
			// Same 10-try, 3-unit spacing rule as the idle location, drawn from dashFlurryArea.
			// The result also becomes the dash target.
			int maxCount = 10;
			do 
			{
				location.Value = darkJet.MySpawnMetaData.dashFlurryArea.AcquireNewTargetPosition();
				maxCount--;
				if(maxCount <= 0)
				{
					break;
				}
			} 
			while((location.Value - transform.position).sqrMagnitude < (3f * 3f));
			
			darkJet.SetDashTarget(location.Value);
			
			return TaskStatus.Inactive;
		}
	}
	
	[TaskCategory("NPCController/DarkJet")]
	public class DarkJetGetMeteorSlamStart : DarkJetBossAction
	{
		public SharedVector3 location;
		
		public override TaskStatus ExecuteAction (DarkJetController darkJet)
		{
			location.Value = darkJet.MySpawnMetaData.meteorSlamStartPoint.AcquireNewTargetPosition();
			
			return TaskStatus.Inactive;
		}
	}
	
	[TaskCategory("NPCController/DarkJet")]
	public class DarkJetGetSlamAOELocation : DarkJetBossAction
	{
		public SharedInt index;
		public SharedVector3 location;
		
		public override TaskStatus ExecuteAction (DarkJetController darkJet)
		{
			// Indexes dashFlurryStartGroundPoints, so index.Value must be valid for that array.
			location.Value = darkJet.MySpawnMetaData.dashFlurryStartGroundPoints[index.Value].AcquireNewTargetPosition();
			
			return TaskStatus.Inactive;
		}
	}
}
