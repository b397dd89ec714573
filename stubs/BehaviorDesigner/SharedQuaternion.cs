// Replacement for the Behavior Designer runtime (called members only): a shared Quaternion variable.
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public class SharedQuaternion : SharedVariable<Quaternion>
	{
	}
}
