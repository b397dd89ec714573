// Replacement for the Behavior Designer runtime (called members only): a shared Vector2 variable.
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public class SharedVector2 : SharedVariable<Vector2>
	{
	}
}
