/*
 * Base for NPC actions: caches the NPCController on awake, fails without one, and limits subclass
 * logic to once per tickRate seconds, returning Running in between.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	[TaskCategory("NPCController")]
	public abstract class NPCAction : Action
	{
		protected NPCController npcController;
		public float tickRate;
		public float nextRun;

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
			// With tickRate 0.5 and a run at 10 s, updates before 10.5 s return Running; a
			// tickRate of 0 lets every update through.
			if (Time.time < nextRun) return TaskStatus.Running;
			nextRun = Time.time + tickRate;
			return base.OnUpdate();
		}
	}
}
