// Replacement for the Behavior Designer runtime (called members only): the comparison operators of its float comparison task.
namespace BehaviorDesigner.Runtime.Tasks.Basic.Math
{
	public class FloatComparison
	{
		public enum Operation
		{
			LessThan,
			LessThanOrEqualTo,
			EqualTo,
			NotEqualTo,
			GreaterThanOrEqualTo,
			GreaterThan
		}
	}
}
