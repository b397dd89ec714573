// Replacement for the Behavior Designer runtime (called members only): a shared bool variable.

namespace BehaviorDesigner.Runtime
{
	public class SharedBool : SharedVariable<bool>
	{
		public static implicit operator SharedBool(bool value)
		{
			SharedBool variable = new SharedBool();
			variable.mValue = value;
			return variable;
		}
	}
}
