/*
 * Bug report dialog that sends the subject and details through BugReporter, requires both to be
 * non-empty, and clears the inputs whenever it closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BugReporterUI : BaseWindow
{
    public InputField subject;
    public InputField details;

    public void ClickOK()
    {
        // Unassigned fields fall back to placeholder text, so only an assigned field that is empty
        // blocks sending.
        string subjectText = "no subject";
        string detailsText = "no details";

        if (subject != null)
        {
            subjectText = subject.text;
        }
        if (details != null)
        {
            detailsText = details.text;
        }

        // Both fields are required, so if either is blank, throw a message box.
        if (subjectText.Length == 0 || detailsText.Length == 0)
        {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_both_fields"));
            Analytics.LogAnalytic("Errors", "Type", "BugReporterBothFields");
            return;
        }

        BugReporter.ReportBug(subjectText, detailsText);
        OnClose();
    }

    public void ClickCancel()
    {
        OnClose();
    }

    /// <summary>
    /// Clearing here means both OK and Cancel leave the next report blank.
    /// </summary>
    public override void OnClose()
    {
        if (subject != null)
        {
            subject.text = string.Empty;
        }
        if (details != null)
        {
            details.text = string.Empty;
        }
        base.OnClose();
    }
}
