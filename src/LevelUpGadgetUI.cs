/*
 * Widget that keeps the parameters given to Init and, when both oldLevel and newLevel are present,
 * shows newLevel plus one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class LevelUpGadgetUI : BaseWidgetUI 
{
    public Text levelText;
    private Dictionary<string, string> parmsSave;

    public override void Init(CharacterJaltaria c, LevelDetails l, Dictionary<string, string> parms)
    {
        parmsSave = parms;
    }


    public override void UpdateDisplay()
    {

        if(parmsSave != null && parmsSave.ContainsKey("oldLevel") && parmsSave.ContainsKey("newLevel"))
        {
            // Example: newLevel "4" shows "5"; oldLevel is only checked for presence.
            levelText.text = (int.Parse(parmsSave["newLevel"]) + 1).ToString();
        }
    }
}
