// Replacement for the Behavior Designer runtime (called members only): a task's description.
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
	[AttributeUsage(AttributeTargets.Class)]
	public class TaskDescriptionAttribute : Attribute
	{
		public TaskDescriptionAttribute(string value)
		{
		}
	}
}
