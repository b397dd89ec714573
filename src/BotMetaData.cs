/*
 * Look-up table of per-bot display data set in the inspector and queried by bot name or alias.
 * Every query goes through GetEntry and falls back to a default when nothing matches: false,
 * missingEntrySprite or an empty string.
 */
using System;
using UnityEngine;

public class BotMetaData : MonoBehaviour
{
    public Sprite missingEntrySprite;
    public BotMetaDataEntry[] metaDataEntries;

    public bool ShouldDisplayInMissionPreview(string botName)
    {
        BotMetaDataEntry entry = GetEntry(botName);
        return (entry != null) ? entry.displayInMissionPreview : false;
    }

    public bool IsBoss(string botName)
    {
        BotMetaDataEntry entry = GetEntry(botName);
        return (entry != null) ? entry.isBoss : false;
    }

    public Sprite GetSprite(string botName)
    {
        BotMetaDataEntry entry = GetEntry(botName);
        if(entry != null)
        {
            return entry.sprite;
        }
        return missingEntrySprite;
    }

    public string GetLootTable (string botName)
    {
        BotMetaDataEntry entry = GetEntry(botName);
        if (entry != null)
        {
            return entry.lootTable;
        }
        return string.Empty;
    }

    /// <summary>
    /// Linear scan in array order, comparing case-insensitively with the invariant culture; each
    /// entry's name is checked before its aliases and the first match wins, so a name that is also
    /// an earlier entry's alias returns that earlier entry. Entry names must be non-null, while
    /// aliases may be null.
    /// </summary>
    public BotMetaDataEntry GetEntry (string botName)
    {
        for(int iter = 0; iter < metaDataEntries.Length; ++iter)
        {
            if (metaDataEntries[iter].name.Equals(botName, StringComparison.InvariantCultureIgnoreCase))
            {
                return metaDataEntries[iter];
            }

            if (metaDataEntries[iter].aliases != null)
            {
                for (int aliasIter = 0; aliasIter < metaDataEntries[iter].aliases.Length; ++aliasIter)
                {
                    if (metaDataEntries[iter].aliases[aliasIter].Equals(botName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return metaDataEntries[iter];
                    }
                }
            }
        }
        return null;
    }


    [Serializable]
    public class BotMetaDataEntry : IComparable<BotMetaDataEntry>
    {
        public string name;
        public string lootTable;
        public string[] aliases;
        public Sprite sprite;
        public bool isBoss = false;
        public bool displayInMissionPreview = true;

        public BotMetaDataEntry ()
        { }

        /// <summary>
        /// Orders entries by name using the string's default culture-sensitive comparison.
        /// </summary>
        public int CompareTo(BotMetaDataEntry other)
        {
            return name.CompareTo(other.name);
        }
    }
}
