using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Access to the static data files (tables the loaders parse) and their versions.
/// A file is read from persistentDataPath when a downloaded copy is there, else from the Resources
/// asset named by the part of the file name before the first dot. Each file has a data key: that
/// same part without underscores ("JALTARIA_Localization_DB.json" is "JALTARIALocalizationDB"),
/// which is also the loaded flag its loader sets.
/// Versions are key -> integer maps: installed (Resources "DataVersions"), client (the cookie's
/// copy, what the cached files are) and server (the ServerUpdate reply). When the server's are
/// newer, the newer files are fetched with GetStaticDataFiles and cached for the loaders; the
/// loaders still waiting for a file are told through OnDataReady. Data a loader already parsed is
/// replaced on the next start or relaunch.
/// </summary>
public static class StaticDataManager
{
	public class AppVersion
	{
		public int versionCode;
		public string versionString;
	}

	// Server DataVersions entry holding the lowest app versionCode the server still serves.
	private const string minClientVersionKey = "MinClientVersionCode";

	/// <summary>
	/// Raised when the data check with the server is over (newer files fetched, or nothing to
	/// fetch), so loaders whose LoadDataFile returned null can try again.
	/// </summary>
	public static OnStaticDataManagerReady OnDataReady;

	/// <summary>
	/// Raised each time a loader marks its data as loaded.
	/// </summary>
	public static OnStaticDataManagerReady OnDataLoaded;

	public static JSONObject ClientDataVersions { get; set; }
	public static string ClientLastDataServer { get; set; }
	public static int ClientLastTestCategory { get; set; }

	private static JSONObject serverDataVersions;
	private static JSONObject installedDataVersions;
	private static AppVersion appVersion;
	private static HashSet<string> loadedFlags = new HashSet<string>();

	/// <summary>
	/// The version of this build, from the Resources asset "ClientAppVersion"
	/// ({"versionCode":n,"versionString":"x.y.z"}); null while that asset is absent.
	/// </summary>
	public static AppVersion clientAppVersion
	{
		get {
			if (appVersion == null) {
				TextAsset asset = Resources.Load<TextAsset>("ClientAppVersion");
				if (asset != null) {
					JSONObject json = new JSONObject(asset.text, false);
					appVersion = new AppVersion();
					appVersion.versionCode = JsonUtils.GetFieldIntFromJSON(json, "versionCode", 0);
					appVersion.versionString = JsonUtils.GetFieldStringFromJSON(json, "versionString", appVersion.versionCode.ToString());
				}
			}
			return appVersion;
		}
	}

	/// <summary>
	/// Setting the server's versions starts the fetch of every file the server has newer.
	/// </summary>
	public static JSONObject ServerDataVersions
	{
		get { return serverDataVersions; }
		set {
			serverDataVersions = value;
			FetchNewerData();
		}
	}

	/// <summary>
	/// The text of the file, or null when there is neither a cached copy nor a Resources asset.
	/// </summary>
	public static string LoadDataFile(string fileName)
	{
		string localDataPath = Application.persistentDataPath + "/" + fileName;
		if (File.Exists(localDataPath)) {
			try {
				return File.ReadAllText(localDataPath);
			}
			catch (IOException e) {
				Debug.LogError("LoadDataFile " + localDataPath + " Exception: " + e.ToString());
			}
		}

		TextAsset asset = Resources.Load<TextAsset>(fileName.Split('.')[0]);
		if (asset != null) {
			return asset.text;
		}
		return null;
	}

	public static bool IsDataLoaded(string dataKey)
	{
		return loadedFlags.Contains(dataKey);
	}

	public static void SetDataLoadedFlag(string dataKey, bool loaded = true)
	{
		if (loaded) {
			loadedFlags.Add(dataKey);
			if (OnDataLoaded != null) {
				OnDataLoaded();
			}
		}
		else {
			loadedFlags.Remove(dataKey);
		}
	}

	/// <summary>
	/// True when the server's DataVersions name a lowest versionCode above this build's.
	/// </summary>
	public static bool MustUserUpgrade()
	{
		if (serverDataVersions == null || clientAppVersion == null) {
			return false;
		}
		return JsonUtils.GetFieldIntFromJSON(serverDataVersions, minClientVersionKey, 0) > clientAppVersion.versionCode;
	}

	/// <summary>
	/// Called with the versions of the files installed with the build. A cached file older than the
	/// installed one is deleted, and the client versions become at least the installed ones.
	/// </summary>
	public static void UpdateClientVersionsToInstalled(JSONObject installed)
	{
		installedDataVersions = installed;
		if (ClientDataVersions == null || ClientDataVersions.type != JSONObject.Type.OBJECT) {
			ClientDataVersions = new JSONObject(JSONObject.Type.OBJECT);
		}
		if (installed == null || installed.type != JSONObject.Type.OBJECT) {
			return;
		}

		List<string> staleKeys = new List<string>();
		for (int i = 0; i < installed.keys.Count; i++) {
			string key = installed.keys[i];
			int installedVersion = JsonUtils.ConvertToInteger(installed.list[i]);
			if (JsonUtils.GetFieldIntFromJSON(ClientDataVersions, key, -1) < installedVersion) {
				staleKeys.Add(key);
				ClientDataVersions.SetField(key, installedVersion);
			}
		}
		DeleteCachedFiles(staleKeys);
	}

	/// <summary>
	/// LevelLoader.ReLaunch clears the tables, so every loader has to load and flag its data again.
	/// </summary>
	public static void OnRelaunch()
	{
		loadedFlags.Clear();
		serverDataVersions = null;
	}

	private static string DataKeyOf(string fileName)
	{
		return fileName.Split('.')[0].Replace("_", "");
	}

	private static string CurrentDataServer()
	{
		return ClientRequests.CreateBasicUrl(string.Empty);
	}

	private static int CurrentTestCategory()
	{
		return (AccountManager.Instance != null) ? AccountManager.Instance.TestCategory : 0;
	}

	private static void DeleteCachedFiles(List<string> dataKeys)
	{
		if (dataKeys.Count == 0 || !Directory.Exists(Application.persistentDataPath)) {
			return;
		}
		foreach (string path in Directory.GetFiles(Application.persistentDataPath)) {
			if (dataKeys.Contains(DataKeyOf(Path.GetFileName(path)))) {
				File.Delete(path);
			}
		}
	}

	private static void RaiseDataReady()
	{
		if (OnDataReady != null) {
			OnDataReady();
		}
	}

	/// <summary>
	/// Asks GetStaticDataFiles for each key whose server version is above the client's, one header
	/// per key with the client's version as its value. Cached files come from one server and test
	/// category; when either has changed since, they are dropped and only the installed versions
	/// count.
	/// </summary>
	private static void FetchNewerData()
	{
		if (serverDataVersions == null || serverDataVersions.type != JSONObject.Type.OBJECT || MustUserUpgrade()) {
			RaiseDataReady();
			return;
		}

		if (ClientDataVersions == null || ClientDataVersions.type != JSONObject.Type.OBJECT) {
			ClientDataVersions = new JSONObject(JSONObject.Type.OBJECT);
		}
		if (ClientLastDataServer != CurrentDataServer() || ClientLastTestCategory != CurrentTestCategory()) {
			DeleteCachedFiles(new List<string>(ClientDataVersions.keys));
			ClientDataVersions = (installedDataVersions != null) ? new JSONObject(installedDataVersions.ToString()) : new JSONObject(JSONObject.Type.OBJECT);
			ClientLastDataServer = CurrentDataServer();
			ClientLastTestCategory = CurrentTestCategory();
		}

		Dictionary<string, string> wanted = new Dictionary<string, string>();
		for (int i = 0; i < serverDataVersions.keys.Count; i++) {
			string key = serverDataVersions.keys[i];
			if (key == minClientVersionKey) {
				continue;
			}
			int clientVersion = JsonUtils.GetFieldIntFromJSON(ClientDataVersions, key, -1);
			if (JsonUtils.ConvertToInteger(serverDataVersions.list[i]) > clientVersion) {
				wanted[key] = clientVersion.ToString();
			}
		}

		if (wanted.Count == 0 || ClientRequests.Instance == null) {
			RaiseDataReady();
			return;
		}
		ClientRequests.Instance.GetStaticDataFiles(wanted, GetStaticDataFilesCallback);
	}

	/// <summary>
	/// The reply holds one entry per data key:
	/// {"CharacterDb":{"FileName":"CharacterDb.json","Version":3,"Data":"&lt;Base64 of the file&gt;"},...}.
	/// Each file is written to persistentDataPath and its client version raised; the cookie keeps
	/// the versions. On failure the client keeps what it has.
	/// </summary>
	private static void GetStaticDataFilesCallback(WWW request, float timer)
	{
		if (!ClientRequests.DidRequestError(request, timer, "GetStaticDataFiles")) {
			JSONObject result = new JSONObject(request.text, false);
			if (result.type == JSONObject.Type.OBJECT) {
				for (int i = 0; i < result.keys.Count; i++) {
					JSONObject entry = result.list[i];
					string fileName = JsonUtils.GetFieldStringFromJSON(entry, "FileName", null);
					string data = JsonUtils.GetFieldStringFromJSON(entry, "Data", null);
					if (fileName == null || data == null) {
						continue;
					}
					File.WriteAllBytes(Application.persistentDataPath + "/" + Path.GetFileName(fileName), Convert.FromBase64String(data));
					ClientDataVersions.SetField(result.keys[i], JsonUtils.GetFieldIntFromJSON(entry, "Version", 0));
				}
				if (AccountManager.Instance != null) {
					AccountManager.Instance.SaveCookie();
				}
			}
		}
		RaiseDataReady();
	}
}
