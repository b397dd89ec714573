using UnityEngine;
using System.Collections;

/// <summary>
/// Scene object that plays the music: a primary track (the scene's own music) and a secondary
/// track picked by key (e.g. "victory", "defeat": the name of one of secondaryClips), crossfaded
/// in real time. MusicVolume is the global music volume, kept in the cookie.
/// </summary>
public class MusicManager : MonoBehaviour
{
	protected static float musicVolume = 1.0f;
	public static float MusicVolume
	{
		get { return musicVolume; }
		set
		{
			musicVolume = value;
			if (Instance != null)
			{
				Instance.ApplyVolume();
			}
		}
	}

	public static MusicManager Instance { get; protected set; }

	public AudioSource primaryAudio;
	public AudioSource secondaryAudio;
	public AudioClip[] secondaryClips;

	// Share of the music volume given to the primary track; the secondary gets the rest.
	protected float primaryMix = 1f;
	protected bool primaryActive = true;

	public bool IsPrimaryAudioPlaying
	{
		get { return primaryActive; }
	}

	void Awake()
	{
		Instance = this;
		ApplyVolume();
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public static void ToggleMute()
	{
		// Like SoundManager: unmuting sets the volume to 1.
		MusicVolume = (musicVolume > 0) ? 0 : 1;
	}

	public static void SetMuted(bool muted)
	{
		MusicVolume = (muted ? 0 : 1);
	}

	public void FadeToPrimaryAudio(float fadeTime)
	{
		primaryActive = true;
		StopAllCoroutines();
		StartCoroutine(Fade(1f, fadeTime));
	}

	// An unknown key leaves the music as it is.
	public void FadeToSecondaryAudio(string trackKey, float fadeTime)
	{
		AudioClip clip = null;
		if (secondaryClips != null)
		{
			foreach (AudioClip c in secondaryClips)
			{
				if (c != null && c.name == trackKey)
				{
					clip = c;
				}
			}
		}
		if (clip == null || secondaryAudio == null)
		{
			Debug.LogWarning("MusicManager: no secondary track " + trackKey);
			return;
		}

		secondaryAudio.clip = clip;
		secondaryAudio.Play();
		primaryActive = false;
		StopAllCoroutines();
		StartCoroutine(Fade(0f, fadeTime));
	}

	protected IEnumerator Fade(float targetMix, float fadeTime)
	{
		float startMix = primaryMix;
		float timer = 0f;
		while (timer < fadeTime)
		{
			timer += Time.unscaledDeltaTime;
			primaryMix = Mathf.Lerp(startMix, targetMix, timer / fadeTime);
			ApplyVolume();
			yield return null;
		}
		primaryMix = targetMix;
		ApplyVolume();

		if (primaryMix >= 1f && secondaryAudio != null)
		{
			secondaryAudio.Stop();
		}
	}

	protected void ApplyVolume()
	{
		if (primaryAudio != null)
		{
			primaryAudio.volume = musicVolume * primaryMix;
		}
		if (secondaryAudio != null)
		{
			secondaryAudio.volume = musicVolume * (1f - primaryMix);
		}
	}
}
