/*
 * Starts a fade of the music manager to the secondary track named by trackKey, lasting fadeTime,
 * once the object starts.
 */
using UnityEngine;

public class SecondaryMusicHelper : MonoBehaviour
{
    public float fadeTime;
    public string trackKey = string.Empty;

    public void Start()
    {
        if (MusicManager.Instance != null && trackKey.Length > 0)
            MusicManager.Instance.FadeToSecondaryAudio(trackKey, fadeTime);
    }
}
