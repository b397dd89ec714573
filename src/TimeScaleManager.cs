using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Each TimeScaleGroup keeps its own scale; Time.timeScale is the product of all groups that are
/// set, so a group at 0 (a pause) holds time still whatever the others ask for. A cleared group
/// counts as 1.
/// </summary>
public static class TimeScaleManager
{
	private static Dictionary<TimeScaleGroup, float> groupScales = new Dictionary<TimeScaleGroup, float>();

	public static float TimeScale
	{
		get { return Time.timeScale; }
	}

	public static void SetTimeScale( float timeScale, TimeScaleGroup group )
	{
		groupScales[ group ] = timeScale;
		Apply();
	}

	public static float GetTimeScale( TimeScaleGroup group )
	{
		float timeScale;
		if ( groupScales.TryGetValue( group, out timeScale ) ) {
			return timeScale;
		}
		return 1f;
	}

	public static void ClearTimeScale( TimeScaleGroup group )
	{
		groupScales.Remove( group );
		Apply();
	}

	// Drops every group, back to normal speed.
	public static void Clear()
	{
		groupScales.Clear();
		Apply();
	}

	private static void Apply()
	{
		float timeScale = 1f;
		foreach ( float groupScale in groupScales.Values ) {
			timeScale *= groupScale;
		}
		Time.timeScale = timeScale;
	}

	// Waits in real time, so it also runs out while time is scaled down or paused.
	public static IEnumerator WaitForRealSeconds( float seconds )
	{
		float endTime = Time.realtimeSinceStartup + seconds;
		while ( Time.realtimeSinceStartup < endTime ) {
			yield return null;
		}
	}

	public static void DisplayDebugGUI()
	{
		GUILayout.Label( "TimeScale: " + Time.timeScale );
		foreach ( KeyValuePair<TimeScaleGroup, float> kvp in groupScales ) {
			GUILayout.Label( kvp.Key + ": " + kvp.Value );
		}
	}
}
