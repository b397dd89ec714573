// Replacement for the Behavior Designer runtime (called members only): a shared Vector3 variable.
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public class SharedVector3 : SharedVariable<Vector3>
	{
		public static implicit operator SharedVector3(Vector3 value)
		{
			SharedVector3 variable = new SharedVector3();
			variable.mValue = value;
			return variable;
		}
	}
}
