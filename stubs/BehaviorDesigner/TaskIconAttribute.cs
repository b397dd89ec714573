// Replacement for the Behavior Designer runtime (called members only): a task's icon.
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
	[AttributeUsage(AttributeTargets.Class)]
	public class TaskIconAttribute : Attribute
	{
		public TaskIconAttribute(string value)
		{
		}
	}
}
