// Replacement for the Behavior Designer runtime (called members only): a shared GameObject variable.
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public class SharedGameObject : SharedVariable<GameObject>
	{
	}
}
