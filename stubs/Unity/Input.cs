// Stand-in for the Unity engine API (UnityEngine.Input).
namespace UnityEngine
{
	// No keyboard, pointer, touch or joystick: nothing is ever pressed.
	public static class Input
	{
		static readonly Touch[] s_NoTouches = new Touch[0];

		public static int touchCount
		{
			get { return 0; }
		}

		public static Touch[] touches
		{
			get { return s_NoTouches; }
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
