// Replacement for the Behavior Designer runtime (called members only): the category a task is listed under.
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
	[AttributeUsage(AttributeTargets.Class)]
	public class TaskCategoryAttribute : Attribute
	{
		public TaskCategoryAttribute(string value)
		{
		}
	}
}
