// Stand-in for the Unity engine API (UnityEngine.RenderTexture).
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		// A blank render target (placeholder for missing art).
		internal RenderTexture()
		{
		}
	}
}
