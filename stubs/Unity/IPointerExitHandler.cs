// Stand-in for the Unity engine API (UnityEngine.EventSystems.IPointerExitHandler).
namespace UnityEngine.EventSystems
{
	public interface IPointerExitHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}
}
