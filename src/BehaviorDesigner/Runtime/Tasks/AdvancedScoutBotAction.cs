/*
 * Base for advanced-scout behavior actions: runs the NPC action update and, only on Success,
 * passes the controller as AdvancedScoutController to ExecuteAction. An Inactive result, or a
 * controller of another type, makes the task report Success.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
  [TaskCategory("NPCController/AdvancedScout")]
  public abstract class AdvancedScoutBotAction : NPCAction
  {
    public override TaskStatus OnUpdate()
    {
      var status = base.OnUpdate();
      if (status != TaskStatus.Success)
      {
        return status;
      }

      var updateStatus = TaskStatus.Inactive;
      AdvancedScoutController controller = npcController as AdvancedScoutController;
      if (controller != null)
      {
        updateStatus = ExecuteAction(controller);
      }

      if (updateStatus != TaskStatus.Inactive)
      {
        return updateStatus;
      }

      return TaskStatus.Success;
    }

    public abstract TaskStatus ExecuteAction(AdvancedScoutController advScoutBot);
  }
}
