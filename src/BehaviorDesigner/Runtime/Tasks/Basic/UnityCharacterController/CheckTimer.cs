/*
 * Reads one of the NPC controller's indexed timers and compares it against a shared float with the
 * chosen operation. It returns Success when the comparison holds.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Returns Success if timer at index meets requirements.")]
    [TaskCategory("NPCController")]
    public class CheckTimer : NPCConditional
    {
		[Tooltip("The timer index to check")]
		public SharedInt timerIndex;
		[Tooltip("The operation to perform")]
        public Basic.Math.FloatComparison.Operation operation;
        [Tooltip("The value to check against")]
        public SharedFloat value;

        public override TaskStatus OnUpdate()
        {
            if (base.OnUpdate() == TaskStatus.Failure)
            {
                return TaskStatus.Failure;
            }

            // The base check runs first, so npcController is read only after that check has
            // passed.
            float timerValue = npcController.TimerValue(timerIndex.Value);
            switch (operation)
            {
                case Basic.Math.FloatComparison.Operation.LessThan: return timerValue < value.Value ? TaskStatus.Success : TaskStatus.Failure;
                case Basic.Math.FloatComparison.Operation.LessThanOrEqualTo: return timerValue <= value.Value ? TaskStatus.Success : TaskStatus.Failure;
                // Exact equality on a float timer seldom holds; the ordered comparisons suit time
                // thresholds better.
                case Basic.Math.FloatComparison.Operation.EqualTo: return timerValue == value.Value ? TaskStatus.Success : TaskStatus.Failure;
                case Basic.Math.FloatComparison.Operation.NotEqualTo: return timerValue != value.Value ? TaskStatus.Success : TaskStatus.Failure;
                case Basic.Math.FloatComparison.Operation.GreaterThanOrEqualTo: return timerValue >= value.Value ? TaskStatus.Success : TaskStatus.Failure;
                case Basic.Math.FloatComparison.Operation.GreaterThan: return timerValue > value.Value ? TaskStatus.Success : TaskStatus.Failure;
            }
            // Reached only for an operation not listed above.
            return TaskStatus.Failure;
        }
    }
}
