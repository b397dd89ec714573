/*
 * Asks the NPC controller to clear the given posture once the base check passes, then returns
 * Success.
 */
namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
    [TaskCategory("NPCController"), TaskDescription("Clears NPCs posture and updates posture to next highest priority. Returns Success.")]
    public class ClearPosture : NPCAction
    {
		/// <summary>
		/// The posture handed to ClearPosture; it is set per task instance.
		/// </summary>
		public CharacterPosture posture;

        public override TaskStatus OnUpdate()
        {
            TaskStatus status = base.OnUpdate();
            if (status != TaskStatus.Success)
            {
                return status;
            }

			npcController.ClearPosture(posture);

            return TaskStatus.Success;
        }
    }
}
