/*
 * Header widget that shows the "headerText" parameter, or an empty string when Init received none.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WindowHeaderWidgetUI : BaseWidgetUI
{
    protected string headerStr = string.Empty;
    public Text windowHeaderText;

    public override void Init(CharacterJaltaria c, LevelDetails l, Dictionary<string, string> parms)
    {
        if (parms != null && parms.ContainsKey("headerText"))
        {
            // The ContainsKey guard keeps TryGetValue from overwriting headerStr with null when
            // the key is missing.
            parms.TryGetValue("headerText", out headerStr);
        }
    }

    public override void UpdateDisplay()
    {
        windowHeaderText.text = headerStr;
    }
}
