// Stand-in for the Unity engine API (UnityEngine.RenderSettings).
namespace UnityEngine
{
	// The scene's fog settings, kept as set.
	public sealed class RenderSettings : Object
	{
		private RenderSettings()
		{
		}

		public static bool fog { get; set; }
		public static FogMode fogMode { get; set; } = FogMode.Linear;
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogStartDistance { get; set; } = 0f;
		public static float fogEndDistance { get; set; } = 300f;
	}
}
