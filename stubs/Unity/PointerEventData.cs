// Stand-in for the Unity engine API (UnityEngine.EventSystems.PointerEventData).
namespace UnityEngine.EventSystems
{
	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}
}
