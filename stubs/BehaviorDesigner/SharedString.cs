// Replacement for the Behavior Designer runtime (called members only): a shared string variable.

namespace BehaviorDesigner.Runtime
{
	public class SharedString : SharedVariable<string>
	{
		public static implicit operator SharedString(string value)
		{
			SharedString variable = new SharedString();
			variable.mValue = value;
			return variable;
		}
	}
}
