// Stand-in for the Unity engine API (UnityEngine.SkinnedMeshRenderer).
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
	}
}
