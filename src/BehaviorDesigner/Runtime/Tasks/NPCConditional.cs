/*
 * Base for NPC conditionals: caches the NPCController from the same GameObject on awake and fails
 * any update while it is missing; unlike the action base, it does not throttle.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	public abstract class NPCConditional : Conditional
	{
		protected NPCController npcController;

		public override void OnAwake()
		{
			base.OnAwake();
			npcController = gameObject.GetComponent<NPCController>();
		}

		public override TaskStatus OnUpdate()
		{
			if (npcController == null)
			{
				Debug.LogWarning("NPCController is null");
				return TaskStatus.Failure;
			}
			return base.OnUpdate();
		}
	}
}
