// Stand-in for the Unity engine API (UnityEngine enums: KeyCode, EventType, SystemLanguage, RuntimePlatform, LogType, CollisionFlags, ForceMode, Space, ...).
using System;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		A = 97,
		D = 100,
		S = 115,
		W = 119
	}

	public enum EventType
	{
		KeyDown = 4,
		KeyUp = 5,
		Layout = 8,
		// Old lower-case names, same values.
		keyDown = 4,
		keyUp = 5
	}

	public enum SystemLanguage
	{
		Afrikaans = 0,
		Arabic = 1,
		Basque = 2,
		Belarusian = 3,
		Bulgarian = 4,
		Catalan = 5,
		/// <summary>
		/// Value 6 is skipped because Unity's Chinese is not defined in this stub, and neither are
		/// Unity's later members such as Unknown.
		/// </summary>
		Czech = 7,
		Danish = 8,
		Dutch = 9,
		English = 10,
		Estonian = 11,
		Faroese = 12,
		Finnish = 13,
		French = 14,
		German = 15,
		Greek = 16,
		Hebrew = 17,
		Hungarian = 18,
		Icelandic = 19,
		Indonesian = 20,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Latvian = 24,
		Lithuanian = 25,
		Norwegian = 26,
		Polish = 27,
		Portuguese = 28,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Slovak = 32,
		Slovenian = 33,
		Spanish = 34,
		Swedish = 35,
		Thai = 36,
		Turkish = 37,
		Ukrainian = 38,
		Vietnamese = 39
	}

	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum LogType
	{
		Error = 0,
		/// <summary>
		/// Unity's Assert (1) is not defined in this stub.
		/// </summary>
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	[Flags]
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4
	}

	public enum RigidbodyConstraints
	{
		None = 0
	}

	public enum ForceMode
	{
		Impulse = 1
	}

	public enum FogMode
	{
		Linear = 1
	}

	public enum SendMessageOptions
	{
		DontRequireReceiver = 1
	}

	public enum Space
	{
		World = 0,
		Self = 1
	}

	public enum FontStyle
	{
		Normal = 0
	}
}
