// Stand-in for the Unity engine API (UnityEngine.Input).
namespace UnityEngine
{
	// No keyboard, pointer or joystick: nothing is ever pressed. The touches of the frame are the
	// ones the host or a test gives (EngineHost.Touches), none by default.
	public static class Input
	{
		internal static Touch[] s_Touches = new Touch[0];

		public static int touchCount
		{
			get { return s_Touches.Length; }
		}

		public static Touch[] touches
		{
			get { return s_Touches; }
		}

		public static bool GetKey(KeyCode key)
		{
			return false;
		}

		public static float GetAxis(string axisName)
		{
			return 0f;
		}

		public static bool GetButton(string buttonName)
		{
			return false;
		}

		public static bool GetButtonDown(string buttonName)
		{
			return false;
		}

		public static bool GetButtonUp(string buttonName)
		{
			return false;
		}

		public static string[] GetJoystickNames()
		{
			return new string[0];
		}
	}
}
