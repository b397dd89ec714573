// Stand-in for the Unity engine API (UnityEngine.YieldInstruction).
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
