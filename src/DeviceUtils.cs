/*
 * Opens outside targets from the game through Application.OpenURL: a prefilled mailto message with
 * an escaped subject and body, a store page, and a homepage.
 */
using UnityEngine;

public static class DeviceUtils
{
    public static void SendEmail(string address, string subject, string body)
    {
        Application.OpenURL("mailto:" + address + "?subject=" + EscapeURLForEmail(subject) + "&body=" + EscapeURLForEmail(body));
    }

    private static string EscapeURLForEmail(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    public static void OpenAppStoreURL()
    {
        Application.OpenURL("market://details?id=com.example.game");
    }
    public static void OpenGameHomepage()
    {
        Application.OpenURL("http://www.game-homepage.example/");
    }
}
