// Stand-in for the Unity engine API (UnityEngine.CustomYieldInstruction).
namespace UnityEngine
{
	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}
}
