// Stand-in for the Unity engine API (UnityEngine.AnimationEvent).
namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public float floatParameter { get; }
		public int intParameter { get; }
	}
}
