/*
 * Finds the level segment that holds the NPC and closes its doors. It returns Success even when
 * there is no segment.
 */
namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Closes the doors in the npcs current room.")]
	[TaskCategory("NPCController")]
	public class CloseDoorsInRoom : NPCAction
	{
		public int phase;

		public override TaskStatus OnUpdate()
		{
            TaskStatus status = base.OnUpdate();
            if (status != TaskStatus.Success)
            {
                return status;
            }

            // GetComponentInParent also checks the NPC's own GameObject before its ancestors.
            LevelSegment segment = npcController.gameObject.GetComponentInParent<LevelSegment>();
            if (segment != null)
            {
                segment.CloseDoors();
            }

			return TaskStatus.Success;
		}
	}
}
