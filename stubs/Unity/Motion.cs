// Stand-in for the Unity engine API (UnityEngine.Motion).
namespace UnityEngine
{
	public class Motion : Object
	{
		internal Motion()
		{
		}
	}
}
