using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Tracks which tutorials the player has seen, shows the others once through the scene's
/// TutorialMenu, and keeps the tracking both in a local file and on the server (the account's
/// "playerflags", sent with UpdateTutorialStatus), so it survives a fresh download.
/// The tracking JSON: {"shown":[ids],"menu":menu bit flags,"namechangereminders":n}.
/// </summary>
public static class TutorialManager
{
	public const ulong SHOW_EQUIP_BITFLAG = 0x1;
	public const ulong SHOW_CHARACTERS_BITFLAG = 0x2;
	public const ulong SHOW_PET_BITFLAG = 0x4;
	public const ulong SHOW_CRAFTING_BITFLAG = 0x8;

	private const string tutorialDataFileName = "TutorialData.json";

	public static TutorialMenu tutorialMenu { get; set; }

	// Menu buttons a tutorial has already revealed, restored from the tracking.
	public static bool showEquip { get; private set; }
	public static bool showCrafting { get; private set; }

	private static HashSet<int> shownTutorials = new HashSet<int>();
	private static int nameChangeReminderCount = 0;
	private static ulong menuFlags = 0;

	private static string GetTutorialDataFileName()
	{
		return Application.persistentDataPath + "/" + tutorialDataFileName;
	}

	// Reads the tracking this device saved; the server's copy arrives later through FromJSON.
	public static void LoadTutorialData()
	{
		shownTutorials.Clear();
		nameChangeReminderCount = 0;
		SetMenuFlags(0);

		string path = GetTutorialDataFileName();
		if (File.Exists(path)) {
			ReadJSON(new JSONObject(File.ReadAllText(path), false));
		}
	}

	// The account's "playerflags": added to what this device already knows.
	public static void FromJSON(JSONObject json)
	{
		ReadJSON(json);
		SaveTutorialData();
	}

	private static void ReadJSON(JSONObject json)
	{
		if (json == null || json.type != JSONObject.Type.OBJECT) {
			return;
		}
		JSONObject shown = JsonUtils.GetFieldWithoutCase(json, "shown");
		if (shown != null && shown.type == JSONObject.Type.ARRAY) {
			foreach (JSONObject id in shown.list) {
				int tutorialId = JsonUtils.ConvertToInteger(id, -1);
				if (tutorialId >= 0) {
					shownTutorials.Add(tutorialId);
				}
			}
		}
		JSONObject menu = JsonUtils.GetFieldWithoutCase(json, "menu");
		if (menu != null) {
			SetMenuFlags(menuFlags | JsonUtils.ConvertToULong(menu));
			if (MenuUIManager.Instance != null) {
				MenuUIManager.Instance.FromTutorialJSON(menu);
			}
		}
		nameChangeReminderCount = Math.Max(nameChangeReminderCount, JsonUtils.ConvertToInteger(JsonUtils.GetFieldWithoutCase(json, "namechangereminders"), 0));
	}

	private static JSONObject ToJSON()
	{
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		List<int> ids = new List<int>(shownTutorials);
		ids.Sort();
		json.AddField("shown", JsonUtils.IntArrayToJSON(ids.ToArray()));
		json.AddField("menu", new JSONObject(menuFlags.ToString(), false));
		json.AddField("namechangereminders", nameChangeReminderCount);
		return json;
	}

	/// <summary>
	/// Adds the menu buttons now shown to the recorded ones. Only the Menu scene's MenuUIManager has
	/// those buttons; the in-game one has none to record.
	/// </summary>
	private static void CaptureMenuFlags()
	{
		MenuUIManager menu = MenuUIManager.Instance;
		if (menu != null && menu.equipScreenButton != null && menu.characterScreenButton != null && menu.petScreenButton != null && menu.craftingScreenButton != null) {
			SetMenuFlags(menuFlags | menu.ToBitFlag());
		}
	}

	private static void SetMenuFlags(ulong flags)
	{
		menuFlags = flags;
		showEquip = (flags & SHOW_EQUIP_BITFLAG) != 0;
		showCrafting = (flags & SHOW_CRAFTING_BITFLAG) != 0;
	}

	private static void SaveTutorialData()
	{
		File.WriteAllText(GetTutorialDataFileName(), ToJSON().ToString());
	}

	// Saves locally and sends the tracking to the server.
	private static void TrackingChanged()
	{
		CaptureMenuFlags();
		SaveTutorialData();
		if (ClientRequests.Instance != null) {
			ClientRequests.Instance.UpdateTutorialStatus(ToJSON());
		}
	}

	public static bool IsInTutorial()
	{
		return tutorialMenu != null && tutorialMenu.IsShowing;
	}

	public static bool HasTutorialShown(TutorialId id)
	{
		return HasTutorialShown((int)id);
	}

	public static bool HasTutorialShown(int id)
	{
		return shownTutorials.Contains(id);
	}

	public static void ShowTutorialIfNeeded(TutorialId id, Component parent = null, bool verbose_p = true)
	{
		ShowTutorialIfNeeded((int)id, parent, verbose_p);
	}

	/// <summary>
	/// Shows the tutorial unless it has been shown before or another one is running. It counts as
	/// shown from the moment it opens. parent is the object the tutorial belongs to.
	/// </summary>
	public static void ShowTutorialIfNeeded(int id, Component parent = null, bool verbose_p = true)
	{
		if (HasTutorialShown(id)) {
			if (verbose_p) {
				Debug.Log("TutorialManager: tutorial " + id + " was already shown");
			}
			return;
		}
		if (IsInTutorial()) {
			if (verbose_p) {
				Debug.Log("TutorialManager: tutorial " + id + " waits, another tutorial is running");
			}
			return;
		}

		shownTutorials.Add(id);
		TrackingChanged();

		if (tutorialMenu != null) {
			tutorialMenu.ShowTutorial(id, parent);
		}
		else {
			// Nothing to show it in: it ends at once.
			TutorialMenu.RaiseTutorialEnd();
		}
	}

	public static void ClearTutorialShown(TutorialId id)
	{
		if (shownTutorials.Remove((int)id)) {
			TrackingChanged();
		}
	}

	public static void ResetTutorialShown()
	{
		if (shownTutorials.Count > 0 || menuFlags != 0) {
			shownTutorials.Clear();
			SetMenuFlags(0);
			TrackingChanged();
		}
	}

	public static int GetNameChangeReminderCount()
	{
		return nameChangeReminderCount;
	}

	public static void IncrementNameChangeReminderCount()
	{
		nameChangeReminderCount++;
		TrackingChanged();
	}
}
