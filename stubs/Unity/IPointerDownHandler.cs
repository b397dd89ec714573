// Stand-in for the Unity engine API (UnityEngine.EventSystems.IPointerDownHandler).
namespace UnityEngine.EventSystems
{
	public interface IPointerDownHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}
}
