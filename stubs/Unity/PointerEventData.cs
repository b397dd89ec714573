// Stand-in for the Unity engine API (UnityEngine.EventSystems.PointerEventData).
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
	}
}
