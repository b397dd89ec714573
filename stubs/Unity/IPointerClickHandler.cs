// Stand-in for the Unity engine API (UnityEngine.EventSystems.IPointerClickHandler).
namespace UnityEngine.EventSystems
{
	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
