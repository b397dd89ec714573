// Stand-in for the Unity engine API (UnityEngine.RuntimeAnimatorController).
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		// A blank controller (placeholder for missing art).
		internal RuntimeAnimatorController()
		{
		}
	}
}
