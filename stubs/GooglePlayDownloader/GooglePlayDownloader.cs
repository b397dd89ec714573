// Plain stand-in for the Google Play expansion-file (OBB) downloader plugin: the expansion files
// are the engine stand-in's streaming-assets folder, installed with the game, so there is never
// anything to fetch.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	public static bool RunningOnAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	// The folder holding the expansion files.
	public static string GetExpansionFilePath()
	{
		return Application.streamingAssetsPath;
	}

	// The main expansion file in the folder; null when it is missing.
	public static string GetMainOBBPath(string expansionFilePath)
	{
		return Directory.Exists(expansionFilePath) ? expansionFilePath : null;
	}

	// The patch expansion file in the folder; null when it is missing.
	public static string GetPatchOBBPath(string expansionFilePath)
	{
		return GetMainOBBPath(expansionFilePath);
	}

	// No store to fetch from here.
	public static void FetchOBB()
	{
	}
}
