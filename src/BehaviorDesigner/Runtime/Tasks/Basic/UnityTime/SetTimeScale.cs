/*
 * A Behavior Designer action that passes a shared float to TimeScaleManager for the default time
 * scale group on each update and succeeds at once.
 */
using System;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityTime
{
	[TaskDescription("Sets the scale at which time is passing."), TaskCategory("Basic/Time")]
	public class SetTimeScale : Action
	{
		[Tooltip("The timescale")]
		public SharedFloat timeScale;

		public SetTimeScale()
		{
		}

		public override TaskStatus OnUpdate()
		{
			global::TimeScaleManager.SetTimeScale(this.timeScale.Value, global::TimeScaleGroup.Default);
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// After a reset, the task applies a scale of zero unless the value is changed.
			this.timeScale.Value = 0f;
		}
	}
}
