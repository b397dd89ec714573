// Stand-in for the Unity engine API (UnityEngine.UI.MaskableGraphic).
namespace UnityEngine.UI
{
	public abstract class MaskableGraphic : Graphic
	{
	}
}
