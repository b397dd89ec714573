// Replacement for the Behavior Designer runtime (called members only): a shared float variable.

namespace BehaviorDesigner.Runtime
{
	public class SharedFloat : SharedVariable<float>
	{
		public static implicit operator SharedFloat(float value)
		{
			SharedFloat variable = new SharedFloat();
			variable.mValue = value;
			return variable;
		}
	}
}
