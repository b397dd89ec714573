/*
 * Cache of bot stat JSON keyed by lowercase bot name, filled from BotDb.json. The file is read at
 * once if available; otherwise loading waits for StaticDataManager's data-ready event.
 * Stat-loading calls apply a bot's character entry, then matching weapon entries and their buf
 * groups, then the shared global bot bufs, to a StatCharacter and its child weapons. OnRelaunch
 * empties the cache so Load can fill it again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class BotDatabase
{
  private static Dictionary<string, JSONObject> botData = new Dictionary<string, JSONObject>();
  public static BotMetaData botMetaData = null;

  public static void Load()
  {
    string jsonData = StaticDataManager.LoadDataFile("BotDb.json");
    if (jsonData != null)
    {
      LoadBotDataFromString(jsonData);
    }
    else
    {
      // Unsubscribing before subscribing keeps a single registration even if Load is called
      // several times before the data is ready.
      StaticDataManager.OnDataReady -= LoadBotDataCallback;
      StaticDataManager.OnDataReady += LoadBotDataCallback;
    }
  }

  private static void LoadBotDataCallback()
  {
    // The handler removes itself first, so it runs once per registration. If the file is still
    // unavailable, nothing loads and the handler is no longer registered.
    StaticDataManager.OnDataReady -= LoadBotDataCallback;
    string jsonData = StaticDataManager.LoadDataFile("BotDb.json");
    if (jsonData != null)
    {
      LoadBotDataFromString(jsonData);
    }
  }

  private static void LoadBotDataFromString(string jsonData)
  {
    JSONObject botDbJson = new JSONObject(jsonData, false);
    // keys and list are parallel. Names are lowercased and the first one wins, so "Scout" followed
    // by "scout" keeps only the first, and entries from an earlier load are kept.
    for (int i = 0; i < botDbJson.list.Count; ++i)
    {
      string botName = botDbJson.keys[i].ToLower();
      if (!botData.ContainsKey(botName))
      {
        botData.Add(botName, botDbJson.list[i]);
      }
    }
    StaticDataManager.SetDataLoadedFlag("BotDb", true);
  }

  public static bool PopulateBotStatCharacter(string botName, StatCharacter statCharacter, int level, bool fetchingStats = false)
  {
    // Lowercased to match the dictionary keys, which were lowercased when the file was loaded.
    botName = botName.ToLower();

    JSONObject botDataJson;
    if (botData.TryGetValue(botName, out botDataJson))
    {
      JSONObject charactersJson = botDataJson.GetField("characters");
      if (charactersJson != null)
      {
        JSONObject characterJson = JsonUtils.GetFieldWithoutCase(charactersJson, botName);
        if (characterJson != null)
        {
          // Resets the stats and initializes them at the given level before applying the JSON.
          // LoadBotData then applies the character entry again, this time keyed by the stat
          // object's name, together with the weapons and bufs.
          statCharacter.ResetRuntime();
          statCharacter.Init(level);
          statCharacter.FromJSON(characterJson, true);

          LoadBotData(statCharacter, botName, fetchingStats);
          return true;
        }
      }
    }

    // Reached when the bot, its "characters" field or its named entry is missing. The stat object
    // is left untouched in that case.
    Debug.LogError("Can't find JSON for Bot: " + botName);
    return false;
  }

  public static void LoadBotData(NPCController bot)
  {
    // The name is taken from the scene object after stripping instance artifacts, then lowercased
    // to match the keys.
    string botName = SceneUtils.RemoveInstanceArtifactsFromName(bot.gameObject.name).ToLower();
    StatCharacter statCharacter = bot.GetComponent<StatCharacter>();
    LoadBotData(statCharacter, botName);
  }

  private static void LoadBotData(StatCharacter statCharacter, string botName, bool fetchingStats = false)
  {
    JSONObject botDataJson;
    if (botData.TryGetValue(botName, out botDataJson))
    {
      JSONObject charactersJson = botDataJson.GetField("characters");
      if (charactersJson != null)
      {
        // The character entry is looked up by the StatCharacter object's own name,
        // case-insensitively, and not by botName.
        JSONObject characterJson = JsonUtils.GetFieldWithoutCase(charactersJson, SceneUtils.RemoveInstanceArtifactsFromName(statCharacter.gameObject.name));
        if (characterJson != null)
        {
          statCharacter.FromJSON(characterJson, true);

          JSONObject bufGroupsJson = JsonUtils.FindKeyInJSON(characterJson, "characterBufGroups", JSONObject.Type.ARRAY);
          if (bufGroupsJson != null)
          {
            BufGroupUtils.ApplyBufGroupsJSONArray(bufGroupsJson, statCharacter, fetchingStats: fetchingStats);
          }
        }
      }

      JSONObject weaponsJson = botDataJson.GetField("weapons");
      if (weaponsJson != null)
      {
        // Includes inactive children. Each weapon is matched to an entry by its object name, and
        // weapons without an entry keep their stats.
        StatWeapon[] bots = statCharacter.GetComponentsInChildren<StatWeapon>(true);
        foreach (StatWeapon weaponStats in bots)
        {
          JSONObject weaponJson = JsonUtils.GetFieldWithoutCase(weaponsJson, weaponStats.gameObject.name);
          if (weaponJson != null)
          {
            weaponStats.FromJSON(weaponJson, true);

            JSONObject bufGroupsJson = JsonUtils.FindKeyInJSON(weaponJson, "weaponBufGroups", JSONObject.Type.ARRAY);
            if (bufGroupsJson != null)
            {
              BufGroupUtils.ApplyBufGroupsJSONArray(bufGroupsJson, weaponStats, fetchingStats: fetchingStats);
            }
          }
        }
      }
    }

    // Apply global bufs.
    if (botData.TryGetValue("botglobalbufs", out botDataJson))
    {
      // Runs even when the bot's own entry is missing. The lookup key is lowercase because every
      // stored key was lowercased.
      JSONObject bufGroupsJson = JsonUtils.FindKeyInJSON(botDataJson, "botGlobalBufGroups", JSONObject.Type.ARRAY);
      if (bufGroupsJson != null)
      {
        BufGroupUtils.ApplyBufGroupsJSONArray(bufGroupsJson, statCharacter, true, fetchingStats);
      }
    }
  }

  public static void OnRelaunch()
  {
    botMetaData = null;
    botData = new Dictionary<string, JSONObject>();
  }
};
