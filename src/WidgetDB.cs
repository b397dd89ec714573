/*
 * Maps widget keys to Resources prefab paths loaded from WidgetSet.json, and spawns widgets from
 * them. Keys are stored and looked up in lower case, so lookups ignore case. If the file is not
 * ready when Load runs, loading waits for StaticDataManager.OnDataReady.
 */
using System.Collections.Generic;
using UnityEngine;

public static class WidgetDB
{
    private static Dictionary<string, string> widgetSet = new Dictionary<string, string>();

    public static void Load()
    {
        var jsonData = StaticDataManager.LoadDataFile("WidgetSet.json");

        if (jsonData != null)
        {
            LoadWidgetDataFromString(jsonData);
        }
        else
        {
            // Removing before adding keeps repeated Load calls from subscribing the callback more
            // than once.
            StaticDataManager.OnDataReady -= LoadWidgetDataCallback;
            StaticDataManager.OnDataReady += LoadWidgetDataCallback;
        }
    }

    private static void LoadWidgetDataCallback()
    {
        // Unsubscribes first, so the callback handles at most one OnDataReady and does not run
        // again on later signals.
        StaticDataManager.OnDataReady -= LoadWidgetDataCallback;
        var jsonData = StaticDataManager.LoadDataFile("WidgetSet.json");
        if (jsonData != null)
        {
            LoadWidgetDataFromString(jsonData);
        }
    }

    private static void LoadWidgetDataFromString(string jsonData)
    {
        JSONObject widgetObj = new JSONObject(jsonData, false);

        for (int i = 0; i < widgetObj.list.Count; i++)
        {
                string key = widgetObj.keys[i].ToLower();			//normalize to all lower case
                // When two keys differ only in case, the first one in the file wins and later ones
                // are ignored.
                if (!widgetSet.ContainsKey(key))
                {
                    widgetSet.Add(key, JsonUtils.ConvertToString(widgetObj.list[i], null));
                }
        }
        StaticDataManager.SetDataLoadedFlag("WidgetSet", true);
    }

    /// <summary>
    /// Returns null for unknown keys; widgetKey must not be null because it is lower-cased before
    /// lookup.
    /// </summary>
    public static string GetWidgetPrefabPath(string widgetKey)
    {
        string prefabName = null;
        widgetSet.TryGetValue(widgetKey.ToLower(),out prefabName);
        return prefabName;
    }

    public static BaseWidget SpawnWidget(string widgetKey, RectTransform parent, BaseWindow win, string sceneKey)
    {
        string prefabName = GetWidgetPrefabPath(widgetKey);
        if (prefabName != null && prefabName != string.Empty)
        {
            Object resource = Resources.Load(prefabName, typeof(GameObject));
            GameObject resourceGO = Object.Instantiate(resource) as GameObject;
            BaseWidget resultWidget = resourceGO.GetComponent<BaseWidget>();
            if (resultWidget != null)
            {
                // The widget is initialised before it is parented under the target RectTransform.
                resultWidget.Init(win, sceneKey);
                resourceGO.transform.SetParent(parent, false);
                return resultWidget;
            }
            else
            {
                Debug.LogError("WidgetDB::SpawnWidget - Bad widget created with no BaseWidget component:" + widgetKey + " in scene:" + sceneKey);
                // A prefab without a BaseWidget is destroyed instead of being left in the scene,
                // and the caller gets null.
                Object.Destroy(resourceGO);
            }
        }
        else
        {
            Debug.LogError("WidgetDB::SpawnWidget - prefab path was null or empty for:" + widgetKey + " in scene:" + sceneKey);
        }
        return null;
    }

    /// <summary>
    /// Drops all entries by swapping in a new dictionary; the loaded flag set earlier is left as it
    /// was.
    /// </summary>
    public static void OnRelaunch()
    {
        widgetSet = new Dictionary<string, string>();
    }
}
