using UnityEngine;

using UnityEngine.UI;

/// <summary>
/// A window which shows the acheivements, link to alternate, and sign out options for google play players.
/// </summary>
public class GooglePlaySubMenu : BaseWindow
{
    public Button link;
    public Button acheivements;
    public Button logout;

    /// <summary>
    /// Each handler closes this menu right after starting its call, whatever the call's outcome.
    /// </summary>
    public void HandleLinkClick()
    {
        SocialGooglePlay.Instance.CheckForAlternateSaves();
        OnClose();
    }

    public void HandleAcheivementClick()
    {
    	Debug.Log("GooglePlay showAchievements");
    	Prime31.PlayGameServices.showAchievements();
        OnClose();
    }

    public void HandleLogoutClick()
    {
    	Debug.Log("GooglePlay Signout");
    	Prime31.PlayGameServices.signOut();
        OnClose();
    }

    public void HandleCancelClick()
    {
        OnClose();
    }
}
