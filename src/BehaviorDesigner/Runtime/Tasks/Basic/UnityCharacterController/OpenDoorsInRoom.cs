/*
 * Finds the LevelSegment on the NPC's object or its nearest ancestor and asks it to open its
 * doors, reporting success even when no segment is found.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Opens the doors in the npcs current room.")]
	public class OpenDoorsInRoom : NPCAction
	{
		public int phase;
		public override TaskStatus OnUpdate()
		{
			TaskStatus superResult = base.OnUpdate();
			if (superResult != TaskStatus.Success)
			{
				return superResult;
			}
		
			LevelSegment levelSegment = npcController.gameObject.GetComponentInParent<LevelSegment>();
			if(levelSegment != null)
			{
				levelSegment.OpenDoors();
			}
			return TaskStatus.Success;
		}
	}
}
