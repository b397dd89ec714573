/*
 * Base class for boss conditions: it looks up the boss controller once at awake. Its update logs a
 * warning and fails while no controller is present.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	public abstract class BossConditional : Conditional
	{
		protected OldBossController bossController;

		public override void OnAwake()
		{
			base.OnAwake();
			// Cached once here; subclasses read bossController in their own updates.
			bossController = gameObject.GetComponent<OldBossController>();
		}

		public override TaskStatus OnUpdate()
		{
			if(bossController == null)
			{
				Debug.LogWarning("BossController is null");
				return TaskStatus.Failure;
			}

			return base.OnUpdate();
		}

    }
}
