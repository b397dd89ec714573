/*
 * Fills one stat row with its localized name and the character's current value, using the float
 * form when present, then the int form, otherwise blank, and always clears the change text.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailedStatListItem : ListItemBase 
{
    public Text title;
    public Text value;
    public Text valueChange;

    public virtual void Init(StatBase.StatInfo statLabel, StatCharacterJaltaria statChar)
    {
        StatBase.StatValue statValue = statChar.GetStatValue(statLabel);

        // The stat's own name is the fallback text when no "stat_" key is localized.
        title.text = LocalizationManager.Instance.GetLocalizedString("stat_" + statLabel.name, statLabel.name);

        StatBase.StatFloatValue floatValue = statValue.GetAsFloat();
        StatBase.StatIntValue intValue = statValue.GetAsInt();

        if(floatValue != null)
        {
            value.text = floatValue.FloatValue.ToString();
        }
        else if(intValue != null)
        {
            value.text = intValue.IntValue.ToString();
        }
        else
        {
            value.text = string.Empty;
        }

        valueChange.text = string.Empty;
    }
}
