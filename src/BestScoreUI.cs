/*
 * Widget that shows the saved best score for a replayable level and hides its text for levels that
 * cannot be replayed. Init only stores the level, so UpdateDisplay must come after Init.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BestScoreUI : BaseWidgetUI
{
    public Text bestScoreText;

    protected LevelDetails levelToShow;

    public override void Init(CharacterJaltaria c, LevelDetails l, Dictionary<string, string> parms)
    {
        levelToShow = l;
    }

    public override void UpdateDisplay()
    {
        if (levelToShow.replayable)
        {
            bestScoreText.gameObject.SetActive(true);
            // The placeholder stays when there is no status or the score is zero or less; for
            // example, a score of 0 shows "--" and a score of 1250 shows "1250".
            bestScoreText.text = "--";

            // See if this level is one that has been completed before
            Level.LevelStatus status = AccountManager.Instance.GetLevelStatusForLevel(levelToShow.key);
            if (status != null && status.score > 0)
            {
                bestScoreText.text = status.score.ToString();
            }
        }
        else
        {
            bestScoreText.gameObject.SetActive(false);
        }
    }
}
