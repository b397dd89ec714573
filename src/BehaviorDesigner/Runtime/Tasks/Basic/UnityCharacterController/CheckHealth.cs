/*
 * Compares the NPC's health with a shared float using the chosen operation, either as raw health
 * or as a fraction of max health. It returns Success when the comparison holds. A failing base
 * check returns Failure before any health is read.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
    [TaskDescription("Returns Success if the current health meets requirements.")]
    [TaskCategory("NPCController")]
    public class CheckHealth : NPCConditional
    {
        [Tooltip("The operation to perform")]
        public Basic.Math.FloatComparison.Operation operation;
        [Tooltip("The value to check against")]
        public SharedFloat value;
		[Tooltip("Indicates if it should check the health using the value as a percentage between 0.0 and 1.0")]
		public SharedBool healthAsPercentage;

        public override TaskStatus OnUpdate()
        {
            if (base.OnUpdate() == TaskStatus.Failure)
            {
                return TaskStatus.Failure;
            }

			float health = npcController.Health;
			if (healthAsPercentage.Value)
			{
				// Both operands are cast to float so the ratio keeps its fraction. Example: 25 /
				// 100 gives 0.25. A MaxHealth of 0 gives infinity or NaN, and NaN makes every case
				// fail except NotEqualTo.
				health = (float)npcController.Health / (float)npcController.MaxHealth;
			}

            switch (operation)
            {
                case Basic.Math.FloatComparison.Operation.LessThan: return health < value.Value ? TaskStatus.Success : TaskStatus.Failure;
                case Basic.Math.FloatComparison.Operation.LessThanOrEqualTo: return health <= value.Value ? TaskStatus.Success : TaskStatus.Failure;
                // This is an exact float equality test, so a ratio like 1/3 seldom matches a typed
                // value.
                case Basic.Math.FloatComparison.Operation.EqualTo: return health == value.Value ? TaskStatus.Success : TaskStatus.Failure;
                case Basic.Math.FloatComparison.Operation.NotEqualTo: return health != value.Value ? TaskStatus.Success : TaskStatus.Failure;
                case Basic.Math.FloatComparison.Operation.GreaterThanOrEqualTo: return health >= value.Value ? TaskStatus.Success : TaskStatus.Failure;
                case Basic.Math.FloatComparison.Operation.GreaterThan: return health > value.Value ? TaskStatus.Success : TaskStatus.Failure;
            }
            // Reached only for an operation not listed above.
            return TaskStatus.Failure;
        }
    }
}
