// Replacement for the Behavior Designer runtime (called members only): a shared GameObject variable.
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public class SharedGameObject : SharedVariable<GameObject>
	{
		public static implicit operator SharedGameObject(GameObject value)
		{
			SharedGameObject variable = new SharedGameObject();
			variable.mValue = value;
			return variable;
		}
	}
}
