// Stand-in for the Unity engine API (UnityEngine.AnimationClip).
namespace UnityEngine
{
	// No keys: a clip has no length.
	public sealed class AnimationClip : Object
	{
		internal AnimationClip()
		{
		}

		public float length
		{
			get { return 0f; }
		}
	}
}
