// Stand-in for the Unity engine API (UnityEngine.MeshRenderer).
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
