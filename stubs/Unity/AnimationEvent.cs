// Stand-in for the Unity engine API (UnityEngine.AnimationEvent).
namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public AnimationEvent()
		{
		}

		public float floatParameter { get; set; }
		public int intParameter { get; set; }
	}
}
