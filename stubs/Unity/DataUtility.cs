// Stand-in for the Unity engine API (UnityEngine.Sprites.DataUtility).
namespace UnityEngine.Sprites
{
	public sealed class DataUtility
	{
		// Sprites here are not packed into atlases: each covers its whole texture, so its outer UV
		// rect (xMin, yMin, xMax, yMax) is the unit square.
		public static Vector4 GetOuterUV(Sprite sprite)
		{
			return new Vector4(0f, 0f, 1f, 1f);
		}
	}
}
