// Replacement for the Behavior Designer runtime (called members only): the category a task is listed under.
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
	[AttributeUsage(AttributeTargets.Class)]
	public class TaskCategoryAttribute : Attribute
	{
		private readonly string value;

		public TaskCategoryAttribute(string value)
		{
			this.value = value;
		}
	}
}
