/*
 * Loads event data on Init if the EventDb set is not loaded yet, and closes the window whenever
 * LevelLoader starts a load. The subscription is removed again on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class DifficultySelectWindow : BaseWindow
{
    #region BaseWindow Methods

    public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
    {
        if (!StaticDataManager.IsDataLoaded("EventDb"))
        {
            EventManager.LoadEventData();
        }

        // Removing the handler before adding it keeps one subscription if Init runs more than
        // once.
        LevelLoader.OnStartLoad -= HandleOnStartLoad;
        LevelLoader.OnStartLoad += HandleOnStartLoad;

        base.Init(f, w, editorMode);
    }

    protected override void OnDestroy()
    {
        LevelLoader.OnStartLoad -= HandleOnStartLoad;

        base.OnDestroy();
    }

    #endregion

    #region Event Handlers

    public void HandleOnStartLoad()
    {
        OnClose();
    }

    public void OnClickTipButton()
    {
        OpenOther("TipWindow");
    }

    /// <summary>
    /// The close button was clicked.
    /// </summary>
    public void OnCloseClick()
    {
        // Only the close button clears ChallengeMode; a close caused by a starting load leaves it
        // set.
        AccountManager.Instance.ChallengeMode = false;
        OnClose();
    }

    #endregion
}
