/*
 * Builds a bug report by appending account, device, graphics, memory, OS and app version details
 * to the user's text, then sends it with a subject to the server through ClientRequests. The reply
 * callback only checks the request for an error.
 */
using UnityEngine;

public static class BugReporter
{
    public static string CollectDeviceInfo()
    {
        string deviceInfo;
        deviceInfo = "\n\n---------------------";
        deviceInfo += "\n" + AccountManager.Instance.AccountName + " (" + AccountManager.Instance.AccountID + ")";
        deviceInfo += "\n" + ClientRequests.DeviceId;
        deviceInfo += "\n" + SystemInfo.deviceModel;
        deviceInfo += "\n" + SystemInfo.deviceName + "\n";
        deviceInfo += "\n" + SystemInfo.graphicsDeviceName;
        deviceInfo += "\n" + SystemInfo.graphicsDeviceVendor;
        deviceInfo += "\n" + SystemInfo.graphicsMemorySize + " GPU RAM\n";
        deviceInfo += "\n" + SystemInfo.operatingSystem;
        deviceInfo += "\n" + SystemInfo.processorType + " | " + SystemInfo.systemMemorySize + " CPU RAM\n";

        // The version line is left out when no client version has been loaded.
        if (StaticDataManager.clientAppVersion != null)
        {
            deviceInfo += "\nApplication version: " + StaticDataManager.clientAppVersion.versionString + "\n";
        }

        return deviceInfo;
    }

    public static void ReportBug(string subject, string userText)
    {
        string bugData = userText + BugReporter.CollectDeviceInfo();
        ClientRequests.Instance.SendBugReportToServer(BugReportedCallback, subject, bugData);
    }

    private static void BugReportedCallback(WWW request, float timer)
    {
        // No further action follows the error check on success.
        if (ClientRequests.DidRequestError(request, timer, "BugReportedCallback"))
        {
            return;
        }
    }
}
