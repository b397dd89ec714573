// Replacement for the Behavior Designer runtime (called members only): a shared int variable.

namespace BehaviorDesigner.Runtime
{
	public class SharedInt : SharedVariable<int>
	{
		public static implicit operator SharedInt(int value)
		{
			SharedInt variable = new SharedInt();
			variable.mValue = value;
			return variable;
		}
	}
}
