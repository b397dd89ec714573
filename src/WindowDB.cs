/*
 * Maps window keys to prefab paths loaded from WindowSet.json, using the same deferred-load
 * pattern and lower-cased keys as WidgetDB. The first of any keys that collide after lower-casing
 * wins, and unknown keys resolve to null.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;


public static class WindowDB
{
    private static Dictionary<string, string> windowSet = new Dictionary<string, string>();

    public static void Load()
    {
        var jsonData = StaticDataManager.LoadDataFile("WindowSet.json");
        if (jsonData != null)
        {
            LoadWindowDataFromString(jsonData);
        }
        else
        {
            StaticDataManager.OnDataReady -= LoadWindowDataCallback;
            StaticDataManager.OnDataReady += LoadWindowDataCallback;
        }
    }

    private static void LoadWindowDataCallback()
    {
        // Self-removal limits the retry to a single OnDataReady event.
        StaticDataManager.OnDataReady -= LoadWindowDataCallback;
        var jsonData = StaticDataManager.LoadDataFile("WindowSet.json");
        if (jsonData != null)
        {
            LoadWindowDataFromString(jsonData);
        }
    }

    private static void LoadWindowDataFromString(string jsonData)
    {
        JSONObject windowObj = new JSONObject(jsonData, false);

        for (int i = 0; i < windowObj.list.Count; i++)
        {
                string key = windowObj.keys[i].ToLower();			//normalize to all lower case
                if (!windowSet.ContainsKey(key))
                {
                    windowSet.Add(key, JsonUtils.ConvertToString(windowObj.list[i], null));
                }
        }
        StaticDataManager.SetDataLoadedFlag("WindowSet", true);
    }

    public static string GetWindowPrefabPath(string windowKey)
    {
        string prefabName = null;
        windowSet.TryGetValue(windowKey.ToLower(), out prefabName);
        return prefabName;
    }

    public static void OnRelaunch()
    {
        windowSet = new Dictionary<string, string>();
    }
}
