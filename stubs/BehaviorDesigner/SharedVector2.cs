// Replacement for the Behavior Designer runtime (called members only): a shared Vector2 variable.
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public class SharedVector2 : SharedVariable<Vector2>
	{
		public static implicit operator SharedVector2(Vector2 value)
		{
			SharedVector2 variable = new SharedVector2();
			variable.mValue = value;
			return variable;
		}
	}
}
