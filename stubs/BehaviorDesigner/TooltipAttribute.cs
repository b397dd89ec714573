// Replacement for the Behavior Designer runtime (called members only): the tooltip of a task field (it wins over Unity's inside these namespaces).
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string value)
		{
		}
	}
}
