/*
 * Asks a temporary user to pick a real name. The popup shows at most once per session and only
 * while the stored reminder count is under two. Submitting checks the name against the blacklist,
 * sends it to the server, and on success stores the name the server returns. Init must run before
 * CheckChangeNamePopup can show anything, because Instance is set there.
 */
using System;
using UnityEngine;
using System.Text;
using UnityEngine.UI;

public class ChangeNamePopup : MenuUIBase
{
    public static ChangeNamePopup Instance { get; private set; }
    public InputField nameInput;
    public Text errorText;

    private const int MaxNameChangeReminderCount = 2;

    private static bool hasAskedThisSession = false;

    /// <summary>
    /// Returns true only when it actually showed the popup. It then raises the stored reminder
    /// count and marks this session as asked.
    /// </summary>
    public static bool CheckChangeNamePopup()
    {
        if (AccountManager.Instance.TemporaryUser &&
            TutorialManager.GetNameChangeReminderCount() < MaxNameChangeReminderCount &&
            !hasAskedThisSession &&
            Instance != null)
        {
            TutorialManager.IncrementNameChangeReminderCount();
            Instance.Show();
            hasAskedThisSession = true;

            return true;
        }        

        return false;
    }

    public override void Init()
    {        
        Instance = this;
    }    

    protected override void OnDestroy()
    {
        // Only the active instance clears the static reference, so a newer popup stays registered
        // when an older one is destroyed.
        if (Instance == this)
            Instance = null;
    }
  
    public void ReportError(string localKey)
    {
        if (errorText != null)
        {
            // The key itself is passed as the fallback, so an unknown key shows as raw text.
            // Without an error label, a message box is used.
            errorText.text = LocalizationManager.Instance.GetLocalizedString(localKey, localKey);
        }
        else
        {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString(localKey, localKey));
        }
    }

    public void ClickOK()
    {
        // An empty field also reaches the log line below, and no request is sent.
        if (nameInput != null && nameInput.text.Length > 0)
        {
            string newUserName = nameInput.text;

            if (SettingsPageUI.ValidateNewNameAgainstBlacklistCharacters(newUserName))
            {
                ClientRequests.Instance.UpdateUserName(newUserName, ChangeNameCallback);
            }
            else
            {
                ReportError("bad_user_name");
            }
        }
        else
        {
            Debug.LogError("No name input field attached to fetch name from!");
        }
    }

    public void OnGUI()
    {
        // Releasing Escape cancels the popup.
        if ((Event.current.type == EventType.KeyUp) &&
            (Event.current.keyCode == KeyCode.Escape))
        {
            ClickCancel();
        }
    }

    public void ClickCancel()
    {
        Hide();
    }

    public void ChangeNameCallback(WWW request, float timer)
    {
        // A request error, a missing NewUserName field or a failed decode reports bad_user_name
        // and leaves the popup open.
        if (!ClientRequests.DidRequestError(request, timer, "UpdateUserName"))
        {
            JSONObject json = new JSONObject(request.text, false);

            if (json != null)
            {
                JSONObject newName = json.GetField("NewUserName");
                if (newName == null)
                {
                    ReportError("bad_user_name");
                    return;
                }

                string modifiedName = null;

                try
                {
                    // The server returns the name as Base64 text of UTF-8 bytes. For example,
                    // "Qm9i" decodes to "Bob".
                    modifiedName = Encoding.UTF8.GetString(Convert.FromBase64String(JsonUtils.ConvertToString(newName, string.Empty)));
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Exception decoding mail subject: " + e.ToString());
                    ReportError("bad_user_name");
                    return;
                }

                // The current rank values are passed as the fallbacks when the response omits
                // these fields.
                AccountManager.Instance.RankingScore = JsonUtils.GetFieldIntFromJSON(json, "RankingScore", AccountManager.Instance.RankingScore);
                AccountManager.Instance.Rank = JsonUtils.GetFieldIntFromJSON(json, "Rank", AccountManager.Instance.Rank);

                AccountManager.Instance.UpdateAccountName(modifiedName);
            }
            Hide();

        }
        else
        {
            ReportError("bad_user_name");
        }
    }
}
