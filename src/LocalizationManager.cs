/*
 * Holds one table of localized strings for the current culture and formats numbers, dates and
 * times for that culture. Create finds or makes the single persistent instance and calls Init.
 * Init builds the empty table and sets the culture from the device language, and the
 * CurrentCulture setter then reloads the string database and raises OnCurrentCultureChanged.
 * Loading first asks StaticDataManager for a cached file. Without one, it preloads from a local
 * copy or a bundled resource and loads again on OnDataReady. The table is rebuilt only when no
 * version is recorded or the server version is newer, and lookups return the caller's default
 * until some load has finished.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Reflection;
using System.Linq;


public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager Instance { get; protected set; }

    /// <summary>
    /// Set by PreLoadLocalizationDB; either this flag or localizationDBLoaded lets
    /// GetLocalizedString read the table.
    /// </summary>
    protected bool localizationDBPreLoaded = false;
    /// <summary>
    /// Set as soon as LoadLocalizationDBFromString runs, even when its version check skips
    /// rebuilding the table.
    /// </summary>
    protected bool localizationDBLoaded = false;
    /// <summary>
    /// Guards against reentry into LoadLocalizationDB; only ReloadLocalizationDB clears it, so a
    /// second plain LoadLocalizationDB call does nothing.
    /// </summary>
    protected bool localizationDBLoading = false;
    /// <summary>
    /// Maps each key to its text in the current language or the English fallback; null until Init,
    /// and a key's value may itself be null.
    /// </summary>
    protected Dictionary<string, string> stringTable = null;

    /// <summary>
    /// Raised after each culture change, once the reload has been started; LocalizedText listens
    /// here to refresh its text.
    /// </summary>
    public static OnLocalization OnCurrentCultureChanged;

    /// <summary>
    /// A later call makes no second instance; it only reloads the database for the current culture.
    /// </summary>
    public static void Create()
    {
        if (Instance == null)
        {
            Instance = FindObjectOfType<LocalizationManager>();

            if (Instance == null)
            {
                GameObject topGO = new GameObject("LocalizationManager");
                Instance = topGO.AddComponent<LocalizationManager>();
            }

            // Keeps the manager and its table alive across scene loads.
            DontDestroyOnLoad(Instance.gameObject);

            Instance.Init();
        }
        else
        {
            Instance.ReloadLocalizationDB();
        }
    }

    public void OnDestroy()
    {
        // Drops any pending OnDataReady subscription so a late data event cannot call back into a
        // destroyed component.
        StaticDataManager.OnDataReady -= LoadLocalizationCallback;

        if (this == Instance)
        {
            Debug.LogWarning("LocalizationManager::OnDestroy was called");
            Instance = null;
        }
        else
        {
            Debug.LogError("LocalizationManager::OnDestroy was called on redundant instance?");
        }
    }

    public bool Init()
    {
        // The table must exist before the culture is set, because the setter's reload clears and
        // fills it.
        stringTable = new Dictionary<string, string>();

        SetCultureFromLanguage(Application.systemLanguage);
		
        return false;
    }

    public System.Globalization.CultureInfo CurrentCulture
    {
        get
        {
            return currentCulture;
        }
        set
        {
            currentCulture = value;		
			
            // Forgetting the loaded version forces LoadLocalizationDBFromString to rebuild the
            // table in the new language instead of skipping it as up to date.
            loadedVersionNumber = -1;

            ReloadLocalizationDB();

            if (OnCurrentCultureChanged != null)
            {
                OnCurrentCultureChanged();
            }
        }
    }

    protected System.Globalization.CultureInfo currentCulture;
    /// <summary>
    /// Version of the data now in the table, where -1 means none is recorded; PreLoadLocalizationDB
    /// fills it from the client versions, defaulting to 0.
    /// </summary>
    protected int loadedVersionNumber = -1;

    public string[] Keys
    {
        get
        {
            if (stringTable == null)
            {
                return null;
            }

            // Returns a sorted copy, so callers cannot change the table through it; returns null
            // before Init.
            string[] toReturn = new string[stringTable.Count];

            stringTable.Keys.CopyTo(toReturn, 0);

            Array.Sort(toReturn);

            return toReturn;
        }
    }

    /// <summary>
    /// Field name looked up in the client and server version JSON.
    /// </summary>
    static string localizationDBKey = @"JALTARIALocalizationDB";
    /// <summary>
    /// Used both as the cache file name and, without its extension, as the Resources asset name.
    /// </summary>
    static string localizationDBFileName = @"JALTARIA_Localization_DB.json";


    public string FormatNumber(float val)
    {
        string format = "N";

        // Whole values drop decimals: under en-US, 1234f gives "1,234" while 1234.5f gives
        // "1,234.50" with the culture's default two digits.
        if (Mathf.Floor(val) == val)
        {
            format = "N0";
        }

        


        // A neutral culture is not passed as the format provider; the thread's current culture
        // formats instead.
        if (this.currentCulture.IsNeutralCulture)
        {
            return val.ToString(format);
        }
        else
        {
            return val.ToString(format, this.currentCulture);
        }
    }

    /// <summary>
    /// Follows the same neutral-culture rule as the float overload; "N0" adds group separators and
    /// no decimals, so 1234567 becomes "1,234,567" under en-US.
    /// </summary>
    public string FormatNumber(int val)
    {
        if (this.currentCulture.IsNeutralCulture)
        {
            return val.ToString("N0");
        }
        else
        {
            return val.ToString("N0", this.currentCulture);
        }
    }

    /// <summary>
    /// Uses the culture's short date pattern, with the same neutral-culture rule.
    /// </summary>
    public string FormatDate(DateTime date)
    {
        if (this.currentCulture.IsNeutralCulture)
        {
            return date.ToString("d");
        }
        else
        {
            return date.ToString("d", this.currentCulture);
        }
    }

    /// <summary>
    /// Uses the culture's short time pattern, with the same neutral-culture rule.
    /// </summary>
    public string FormatTime(DateTime time)
    {
        if (this.currentCulture.IsNeutralCulture)
        {
            return time.ToString("t");
        }
        else
        {
            return time.ToString("t", this.currentCulture);
        }
    }

    /// <summary>
    /// True for any key in the table, even one whose value is null or empty and which
    /// GetLocalizedString would answer with its default.
    /// </summary>
    public bool DoesLocatizationStringExist(string key)
    {
        return stringTable.ContainsKey(key);
    }

    /// <summary>
    /// Falls back to defaultString when nothing has loaded yet, the key is missing, or its value is
    /// null or empty. The verbatim patterns match two backslash characters followed by n or r,
    /// turning that escaped text from the data into a real newline or carriage return.
    /// </summary>
    public string GetLocalizedString(string key, string defaultString="")
    {
        string toRet = defaultString;

        // Named keys are cool and all but what really matters is the could-be-table-specific "value"
        if (localizationDBLoaded || localizationDBPreLoaded)
        {            
            if (stringTable.ContainsKey(key) && stringTable[key] != null && stringTable[key].Length > 0)
            {
                toRet = stringTable[key].Replace(@"\\n", "\n").Replace(@"\\r", "\r");
            }
        }
        
        return toRet;
    }

        /// <summary>
        /// The key is looked up first, so the default also serves as the format string when the key
        /// is missing. A format string whose placeholders don't fit the arguments, such as "{1}"
        /// with one value, is logged and the unformatted default is returned.
        /// </summary>
        public string GetFormattedLocalizedStringWithArgs(string stringKey, string defaultString, params object[] values)
    {
        string unformatted = GetLocalizedString(stringKey, defaultString);

        
        string result;

        if(unformatted != null)
        {

            if (this.currentCulture.IsNeutralCulture)
            {
                try
                {
                    result = String.Format(unformatted, values);
                }
                catch (System.FormatException ex)
                {
                    Debug.LogError(ex.Message);
                    result = defaultString;
                }
            }
            else
            {
                try
                {
                    result = String.Format(this.currentCulture, unformatted, values);
                }
                catch (System.FormatException ex)
                {
                    Debug.LogError(ex.Message);
                    result = defaultString;
                }
            }
        }
        else
        {
            // Reached only when no entry was found and the caller passed a null default.
            return null;
        }


        return result;


    }

    public void ReloadLocalizationDB()
    {
        // Clears the reentry guard so the load below runs.
        localizationDBLoading = false;
        LoadLocalizationDB();
    }

    public void PreLoadLocalizationDB()
    {
        string jsonString = null;

        // A copy in persistent data takes precedence over the bundled resource.
        string localDataPath = Application.persistentDataPath + "/" + localizationDBFileName;
        if (File.Exists(localDataPath))
        {
            try
            {
                jsonString = File.ReadAllText(localDataPath);
            }
            catch (System.IO.IOException e)
            {
                Debug.LogError("LoadDataFile " + localDataPath + " Exception: " + e.ToString());
                // On a read error the table and flags stay as they were.
                return;
            }
        }
        else
        {
            // No locally cached copy of data

            string[] body = localizationDBFileName.Split('.');
            // The resource name is the file name up to its first dot, here
            // JALTARIA_Localization_DB.
            string staticDataStaticName = body[0];

            jsonString = Resources.Load<TextAsset>(staticDataStaticName).text;
        }

        // The table is filled here without the version check, so the preload replaces whatever it
        // held.
        LoadLocalizationDBFromStringInternal(jsonString);

        // Get the server version
        if (StaticDataManager.ClientDataVersions != null)
        {
            // Records the client's version so a later LoadLocalizationDBFromString rebuilds only
            // for a newer server version; with no version info the value stays as it was, such as
            // -1 after a culture change.
            loadedVersionNumber = JsonUtils.GetFieldIntFromJSON(
                StaticDataManager.ClientDataVersions,
                localizationDBKey,
                0);
        }

        localizationDBPreLoaded = true;


    }

    /// <summary>
    /// Cached data from StaticDataManager loads directly. Otherwise the table is filled from the
    /// local or bundled copy at once and loaded again when StaticDataManager reports its data
    /// ready.
    /// </summary>
    public void LoadLocalizationDB()
    {

        if (localizationDBLoading)
        {
            return;
        }

        localizationDBLoading = true;


        // First see if there is cached data
        string jsonString = StaticDataManager.LoadDataFile(localizationDBFileName);

        if (jsonString != null)
        {
            LoadLocalizationDBFromString(jsonString);
        }
        else
        {
            PreLoadLocalizationDB();
            // Else if there was not cached data, go get the data from the server
            StaticDataManager.OnDataReady -= LoadLocalizationCallback;
            // Removing the handler before adding it keeps a single subscription when this path
            // runs more than once.
            StaticDataManager.OnDataReady += LoadLocalizationCallback;
        }
    }

    public void LoadLocalizationCallback()
    {
        // Unsubscribes first so the callback runs once per request.
        StaticDataManager.OnDataReady -= LoadLocalizationCallback;

        string jsonString = StaticDataManager.LoadDataFile(localizationDBFileName);

        // If the file is still missing, the preloaded table stays in use.
        if (jsonString != null)
        {
            LoadLocalizationDBFromString(jsonString);
        }
    }

    protected void LoadLocalizationDBFromString(string jsonString)
    {
        // Marked loaded even when the rebuild below is skipped, since the preloaded table is then
        // current.
        localizationDBLoaded = true;

        // Just incase data is preloaded, for some reason, and has already been cached,
        // dont load in the data

        if (loadedVersionNumber < 0 ||
            (
                StaticDataManager.ServerDataVersions != null &&
                JsonUtils.GetFieldIntFromJSON(
                StaticDataManager.ServerDataVersions,
                localizationDBKey,
                0) > loadedVersionNumber
                )
            )
        {
            // Rebuilds when no version is recorded or the server is newer: with 3 loaded, server 4
            // rebuilds while server 3 keeps the current table.
            LoadLocalizationDBFromStringInternal(jsonString);
        }


        // Good to mark this data as loaded here
        StaticDataManager.SetDataLoadedFlag("JALTARIALocalizationDB", true);
    }

    protected void LoadLocalizationDBFromStringInternal(string jsonString)
    {
        // Clearing first means a parse failure below leaves an empty table, so lookups then return
        // their defaults.
        stringTable.Clear();

        JSONObject jsonObjs = new JSONObject(jsonString);
        if (jsonObjs == null)
        {
            Debug.LogError("Failed to load the " + localizationDBFileName + " file: could not make root json object");
            return;
        }

        // Entries are read from the list under the "localization" field.
        JSONObject locObjs = jsonObjs.GetField("localization");

        if (locObjs == null)
        {
            Debug.LogError("Failed to load the " + localizationDBFileName + " file: could not find localization sub-object");
            return;
        }

        if (locObjs.list.Count > 0)
        {
            for (int i = 0; i < locObjs.list.Count; ++i)
            {
                JSONObject stringStuff = locObjs.list[i];

                string key = JsonUtils.GetFieldStringFromJSON(stringStuff, "GOOGLEFU_ID", null);

                // Each entry has one field per language, named by its two-letter code in lower
                // case, such as "fr" for fr-FR.
                string val = JsonUtils.GetFieldStringFromJSON(stringStuff, currentCulture.TwoLetterISOLanguageName.ToLower(), null);

                // English is always fallback language
                if( string.IsNullOrEmpty(val) )
                {
                    // If English is missing too, val stays null or empty and lookups use the
                    // caller's default.
                    val = JsonUtils.GetFieldStringFromJSON(stringStuff, "en", null);
                }

                if (key != null)
                {
                    // Indexer assignment lets a later duplicate key overwrite an earlier one.
                    stringTable[key] = val;
                }
                else
                {
                    Debug.LogError("Found null key when loading localization DB! stringStuff =\n" + stringStuff.ToString(), this.gameObject);
                    continue;
                }


            }
        }
        else
        {
            Debug.LogError("Failed to load the " + localizationDBFileName + " file: count less than 0");
        }
    }

    /// <summary>
    /// CreateSpecificCulture turns a language code into its specific culture, such as "fr" into
    /// fr-FR, so formatting takes the provider path; English and any unlisted language give en-US.
    /// </summary>
    public static System.Globalization.CultureInfo GetCultureFromLanguage(SystemLanguage language)
	{
		switch (language)
		{
		case (SystemLanguage.Afrikaans):
			return System.Globalization.CultureInfo.CreateSpecificCulture("af");

		case (SystemLanguage.Arabic):
			return System.Globalization.CultureInfo.CreateSpecificCulture("ar");

		case (SystemLanguage.Basque):
			return System.Globalization.CultureInfo.CreateSpecificCulture("eu");

		case (SystemLanguage.Belarusian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("be");

		case (SystemLanguage.Bulgarian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("bg");

		case (SystemLanguage.Catalan):
			return System.Globalization.CultureInfo.CreateSpecificCulture("ca");

		case (SystemLanguage.Czech):
			return System.Globalization.CultureInfo.CreateSpecificCulture("cs");

		case (SystemLanguage.Danish):
			return System.Globalization.CultureInfo.CreateSpecificCulture("da");

		case (SystemLanguage.Dutch):
			return System.Globalization.CultureInfo.CreateSpecificCulture("nl");

		case (SystemLanguage.English):
			return new System.Globalization.CultureInfo("en-US");

		case (SystemLanguage.Estonian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("et");

		case (SystemLanguage.Faroese):
			return System.Globalization.CultureInfo.CreateSpecificCulture("fo");

		case (SystemLanguage.Finnish):
			return System.Globalization.CultureInfo.CreateSpecificCulture("fi");

		case (SystemLanguage.French):
			return System.Globalization.CultureInfo.CreateSpecificCulture("fr");

		case (SystemLanguage.German):
			return System.Globalization.CultureInfo.CreateSpecificCulture("de");

		case (SystemLanguage.Greek):
			return System.Globalization.CultureInfo.CreateSpecificCulture("el");

		case (SystemLanguage.Hebrew):
			return System.Globalization.CultureInfo.CreateSpecificCulture("he");

		case (SystemLanguage.Hungarian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("hu");

		case (SystemLanguage.Icelandic):
			return System.Globalization.CultureInfo.CreateSpecificCulture("is");

		case (SystemLanguage.Indonesian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("id");

		case (SystemLanguage.Italian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("it");

		case (SystemLanguage.Japanese):
			return System.Globalization.CultureInfo.CreateSpecificCulture("ja");

		case (SystemLanguage.Korean):
			return System.Globalization.CultureInfo.CreateSpecificCulture("ko");

		case (SystemLanguage.Latvian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("lv");

		case (SystemLanguage.Lithuanian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("lt");

        case (SystemLanguage.Norwegian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("no");

		case (SystemLanguage.Polish):
			return System.Globalization.CultureInfo.CreateSpecificCulture("pl");

	    case (SystemLanguage.Portuguese):
			return System.Globalization.CultureInfo.CreateSpecificCulture("pt");

		case (SystemLanguage.Romanian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("ro");

		case (SystemLanguage.Russian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("ru");

		case (SystemLanguage.SerboCroatian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("hr");

		case (SystemLanguage.Slovak):
			return System.Globalization.CultureInfo.CreateSpecificCulture("sk");

		case (SystemLanguage.Slovenian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("sl");

		case (SystemLanguage.Spanish):
			return System.Globalization.CultureInfo.CreateSpecificCulture("es");

		case (SystemLanguage.Swedish):
			return System.Globalization.CultureInfo.CreateSpecificCulture("sv");

		case (SystemLanguage.Thai):
			return System.Globalization.CultureInfo.CreateSpecificCulture("th");

		case (SystemLanguage.Turkish):
			return System.Globalization.CultureInfo.CreateSpecificCulture("tr");

		case (SystemLanguage.Ukrainian):
			return System.Globalization.CultureInfo.CreateSpecificCulture("uk");

		case (SystemLanguage.Vietnamese):
			return System.Globalization.CultureInfo.CreateSpecificCulture("vi");

		default:
			break;
		}

        return new System.Globalization.CultureInfo("en-US");
    }

	public void SetCultureFromLanguage(SystemLanguage language)
	{
        // Goes through the property setter, so this also reloads the table and raises
        // OnCurrentCultureChanged.
        CurrentCulture = GetCultureFromLanguage(language);
	}
}
