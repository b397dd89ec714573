// Stand-in for the Unity engine API (UnityEngine.Input).
using System.Collections.Generic;

namespace UnityEngine
{
	// No keyboard, pointer or joystick: nothing is ever pressed. The touches are those the host or a
	// test gives the frame (EngineHost.Touch).
	public static class Input
	{
		internal static readonly List<Touch> s_Touches = new List<Touch>();

		public static int touchCount
		{
			get { return s_Touches.Count; }
		}

		public static Touch[] touches
		{
			get { return s_Touches.ToArray(); }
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
