// Stand-in for the Unity engine API (UnityEngine.Events.UnityAction).
namespace UnityEngine.Events
{
	public delegate void UnityAction();
}
