// Stand-in for the Unity engine API (UnityEngine.AudioClip).
namespace UnityEngine
{
	// No samples: a clip has no length.
	public sealed class AudioClip : Object
	{
		// A blank clip (placeholder for missing audio).
		internal AudioClip()
		{
		}

		public float length
		{
			get { return 0f; }
		}
	}
}
