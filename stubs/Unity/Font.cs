// Stand-in for the Unity engine API (UnityEngine.Font).
namespace UnityEngine
{
	public sealed class Font : Object
	{
		// No glyph atlas: nothing to prepare.
		public void RequestCharactersInTexture(string characters, int size, FontStyle style)
		{
		}
	}
}
