/*
 * Turns CSV text into item definitions. CsvReader splits the text into lines, then splits each
 * line into comma-separated fields. ItemReader walks those rows and maps the type and rarity
 * tokens to LootItem enums. It also parses the id and an optional RGB icon colour, then passes
 * each accepted row to the LootItem constructor. Rows are read in order through the shared curLine
 * cursor, and EOF is set only by a read past the last line.
 */
using UnityEngine;
using System.Security.Cryptography;

/* General Defines and Enums (Always Statics)
 * */

public class CsvReader
{
    public CsvReader(string fileAsText)
    {
        // Carriage returns are removed before splitting, so CRLF text gives the same lines as LF
        // text. A trailing newline still leaves one final empty line.
        fileAsText = fileAsText.Replace("\r", string.Empty);
        fileAsLines = fileAsText.Split('\n');
        curLine = 0;

        EOF = false;
    }

    /// <summary>
    /// Index of the next line ReadLine will return. It only moves forward, and ReadLine returns
    /// null once it passes the last line.
    /// </summary>
    public int curLine;
    public string[] fileAsLines;

    public string ReadLine()
    {
        if (curLine < fileAsLines.Length)
        {
            return fileAsLines[curLine++];
        }
        return null;
    }

    private string[] SplitCsvLine(string line)
    {
        // Fields are split at every comma and quotes get no special treatment, so a field value
        // can't itself contain a comma. Empty fields stay as empty strings.
        string[] fields = line.Split(',');
        return fields;
    }

    public bool EOF
    {
        get;
        set;
    }

    public string[] ReadRow()
    {
        string line = ReadLine();
        // EOF becomes true only on a read past the end, not on a blank line. A loop on !EOF
        // therefore makes one extra call that returns null.
        if (line == null)
        {
            EOF = true;
        }
        // Blank lines and the end of input both give null, so callers skip null rows instead of
        // stopping on them.
        if (string.IsNullOrEmpty(line))
        {
            return null;
        }
        return SplitCsvLine(line);
    }
}


public class ItemReader : CsvReader
{
    /// <summary>
    /// Column positions in an item row. Name, id and type must be present; the later columns are
    /// read only when the row is long enough.
    /// </summary>
    const int NAME_COL = 0;
    const int ID_COL = 1;
    const int TYPE_COL = 2;
    const int RARITY_COL = 3;
    const int PREFAB_COL = 4;
    const int ICON_COL = 5;
    const int ICON_COLOR_COL = 6;

    const int NAME_KEY_COL = 7;
    const int DESCRIPTION_KEY_COL = 8;

    const int RECIPE_ID_COL = 9;

    public ItemReader(string fileAsText)
        : base(fileAsText)
    {

    }

    static string[] ItemTypeTokens = {
        "ITEM",
        "ITEM_HIDDEN",
        "COMPONENT",
        "CARD",
        "EQUIPABLE",
        "MONEY",
        "PREMIUM",
        "XP",
        "CLIENT_ITEM",
        "BLUEPRINT",
        "STAMINA",
        "CONSUMABLE_XP"
    };

    static string[] RarityTokens = {
        "COMMON",
        "UNCOMMON",
        "RARE",
        "EPIC",
        "LEGENDARY",
        "CURRENCY"
    };

    /// <summary>
    /// Linear, exact, case-sensitive search that returns the matching token's index cast to
    /// ItemType. When nothing matches, the index equals ItemTypeTokens.Length. The token order
    /// therefore has to follow the enum's order.
    /// </summary>
    LootItem.ItemType IsItemTypeToken(string token)
    {
        int i = 0;
        for (; i < ItemTypeTokens.Length; ++i)
        {
            if (token == ItemTypeTokens[i])
            {
                break;
            }
        }

        return (LootItem.ItemType)i;
    }

    /// <summary>
    /// Same lookup for rarity: the index in RarityTokens cast to Rarity, or RarityTokens.Length
    /// when no token matches.
    /// </summary>
    LootItem.Rarity IsRarityToken(string token)
    {
        int i = 0;
        for (; i < RarityTokens.Length; ++i)
        {
            if (token == RarityTokens[i])
            {
                break;
            }
        }

        return (LootItem.Rarity)i;
    }

    public void Process(string subClassName)
    {
        int i = 0;
        while (!EOF)
        {
            ++i;
            string[] line = ReadRow();
            if (line == null)
            {
                continue;
            }

            // Rows with two or fewer fields have no type column at index 2, so they are skipped.
            if (line.Length <= 2)
            {
                continue;
            }

            LootItem.ItemType itemType = IsItemTypeToken(line[TYPE_COL]);
            if (itemType == LootItem.ItemType.UNKNOWN)
            {
                continue;
            }

            string itemName = line[NAME_COL];

            int itemId;
            // A row whose id cell isn't an integer is dropped entirely.
            if (!int.TryParse(line[ID_COL], out itemId))
            {
                continue;
            }

            LootItem.Rarity itemRarity = LootItem.Rarity.UNKNOWN;
            if (line.Length > RARITY_COL)
            {
                itemRarity = IsRarityToken(line[RARITY_COL]);
            }

            string prefab = null;

            if (line.Length > PREFAB_COL)
            {
                prefab = line[PREFAB_COL];
            }

            string iconName = null;
            if (line.Length > ICON_COL)
            {
                iconName = line[ICON_COL];
            }

            // Icon colour starts as white. The cell holds up to three semicolon-separated 0–255
            // values; for example, "255;128;0" gives r=1, g≈0.502, b=0. Missing or unparsable
            // parts keep 1.0, and alpha is never changed.
            Color iconColor = Color.white;
            string iconColorString = null;
            if (line.Length > ICON_COLOR_COL)
            {
                iconColorString = line[ICON_COLOR_COL];
            }

            if (iconColorString != null)
            {
                string[] iconColors = iconColorString.Split(';');
                float iconColorValue = 1.0f;
                if (iconColors.Length > 0 && float.TryParse(iconColors[0], out iconColorValue))
                {
                    iconColor.r = iconColorValue / 255.0f;
                }
                if (iconColors.Length > 1 && float.TryParse(iconColors[1], out iconColorValue))
                {
                    iconColor.g = iconColorValue / 255.0f;
                }
                if (iconColors.Length > 2 && float.TryParse(iconColors[2], out iconColorValue))
                {
                    iconColor.b = iconColorValue / 255.0f;
                }
            }

            string nameKey = null;
            if (line.Length > NAME_KEY_COL)
            {
                nameKey = line[NAME_KEY_COL];
            }

            string descriptionKey = null;
            if (line.Length > DESCRIPTION_KEY_COL)
            {
                descriptionKey = line[DESCRIPTION_KEY_COL];
            }

            string recipeID = null;
            if (line.Length > RECIPE_ID_COL)
            {
                recipeID = line[RECIPE_ID_COL];
            }

            // Optional cells beyond the row's length reach the constructor as null, and rarity
            // arrives as UNKNOWN.
            new LootItem(itemName, itemId, itemType, itemRarity, prefab, iconName, iconColor, nameKey, descriptionKey, recipeID);
        }
    }
}

/// <summary>
/// Marker attribute with no members; it has meaning only through code that looks for it on a field.
/// </summary>
public class LootItemIdAttribute : PropertyAttribute
{
}

public class LootTableAttribute : PropertyAttribute
{
}
