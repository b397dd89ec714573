// Stand-in for the Unity engine API (UnityEngine.EventSystems.IPointerEnterHandler).
namespace UnityEngine.EventSystems
{
	public interface IPointerEnterHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}
}
