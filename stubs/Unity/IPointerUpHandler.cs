// Stand-in for the Unity engine API (UnityEngine.EventSystems.IPointerUpHandler).
namespace UnityEngine.EventSystems
{
	public interface IPointerUpHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}
}
