/*
 * Plays one clip, picked by weight from sfxList, through an audio source obtained from
 * SoundManager, either looping or as a one-shot timed by a coroutine, and supports pause, resume
 * and stop. Stop hands the source back to SoundManager, and every new Play calls Stop first, so a
 * cue owns at most one source at a time. When soundPack is set, the pack load and unload callbacks
 * swap sfxList and volume for the pack's clips and later restore the saved originals.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SoundCue : MonoBehaviour
{
	[Serializable]
	public class AudioParams
	{
		public AudioClip audioclip;
        public float weight = 1f;
	}

    public AudioParams[] sfxList;
    public float volume = 1f;
	public float chanceToNotPlay;
	public float attenuationMin = 1f;
	public float attenuationMax = 20f;
	public bool is3DSound = true;
	public float pitchMin;
	public float pitchMax;
	public bool autoPlay;
	public bool isLooping;
	public bool isOneShot;
	public bool attachToSoundManager;
	
	[NonSerialized]
	private AudioSource currentAudioSource;

    // Sound Pack stuff
    [HideInInspector]
    public SoundPackTypes soundPack = SoundPackTypes.None;
    [HideInInspector]
    public string soundPackKey = string.Empty;

    private bool isPaused = false;
    protected float originalVolume = 1f;
    protected AudioParams[] originalSfxList = null;

    /// <summary>
    /// Counts a paused cue as playing, so callers can tell a paused cue apart from one that has
    /// finished or was stopped.
    /// </summary>
    public bool IsPlaying
    {
        get
        {
            return isPaused || (currentAudioSource != null && currentAudioSource.isPlaying);
        }
    }

    public bool IsPaused
    {
        get { return isPaused; }
    }
	
	private void Awake()
    {
        if (soundPack != SoundPackTypes.None)
        {
            SoundPackBase.AddSoundPackLoadedCallback(soundPack, new SoundPackChanged(this.OnSoundPackLoaded));
            SoundPackBase.AddSoundPackUnloadedCallback(soundPack, new SoundPackChanged(this.OnSoundPackUnloaded));
        }
	}

    private void OnDestroy()
    {
        if (soundPack != SoundPackTypes.None)
        {
            // The new delegates compare equal to the ones added in Awake, because they wrap the
            // same target and method.
            SoundPackBase.RemoveSoundPackLoadedCallback(soundPack, new SoundPackChanged(this.OnSoundPackLoaded));
            SoundPackBase.RemoveSoundPackUnloadedCallback(soundPack, new SoundPackChanged(this.OnSoundPackUnloaded));
        }
    }

	private void Start()
    {
		if( autoPlay )
		{
			Play();
		}

		if( GetComponent<Renderer>() ) 
			GetComponent<Renderer>().enabled = false;
		
		Invoke( "SetParent", 0.001f );
	}
	
	private void SetParent()
    {
		if (attachToSoundManager && SoundManager.Instance != null)
        {
			transform.parent = SoundManager.Instance.transform;
		}
	}
	
	private void OnDisable()
	{
		if( currentAudioSource != null )
		{
			Invoke( "Stop", 0.001f );
		}
	}
	
	private AudioClip FindAudioClip()
    {
		AudioClip clip = null;
		List<AudioClip> clips = new List<AudioClip>();
        // Weights are scaled by 100 and truncated to int, so a weight of 0.5 becomes 50 and a
        // weight below 0.01 becomes 0.
        int[] weights = new int[sfxList.Length];

        for (int i = 0; i < sfxList.Length; i++)
        {
            clips.Add(sfxList[i].audioclip);
            weights[i] = (int)(100 * sfxList[i].weight);
        }

        clip = RandomWeight<AudioClip>.WeightedChoice(clips, weights);
			
		return clip;
	}

	public void Play()
    {
		if( sfxList.Length <= 0 )
			return;
		
		// Random.value lies in [0,1], so a chanceToNotPlay of 0.25 skips about a quarter of calls
		// and 0 never skips.
		if( chanceToNotPlay > UnityEngine.Random.value )
			return;
		
		Play( (AudioClip)FindAudioClip() );
	}

	/// <summary>
	/// Plays the clip at this index directly, skipping both the weighted choice and
	/// chanceToNotPlay.
	/// </summary>
	public void Play(int index)
    {
        if( sfxList.Length <= 0 || index < 0 || index >= sfxList.Length)
			return;
		
		Play( sfxList[index].audioclip );
	}
	
	private void Play( AudioClip clip )
    {
		Stop();
		
		if( clip == null )
			return;
		
		currentAudioSource = SoundManager.Instance.SpawnAudioSourceForCue(this);
		
		if (attachToSoundManager && SoundManager.Instance != null)
        {
			transform.parent = SoundManager.Instance.transform;
		}

		if( currentAudioSource )
        {
			currentAudioSource.transform.parent = transform;
			currentAudioSource.transform.localPosition = new Vector3(0f,0f,0f);
			currentAudioSource.loop = isLooping;
			
			// Multiplies whatever volume the spawned source already has rather than replacing it.
			currentAudioSource.volume *= this.volume;
			
			currentAudioSource.minDistance = this.attenuationMin;
			currentAudioSource.maxDistance = this.attenuationMax;
			
			// Pitch is an offset from 1, so pitchMin -0.1 and pitchMax 0.2 give a pitch between
			// 0.9 and 1.2.
			currentAudioSource.pitch = 1f + UnityEngine.Random.Range(this.pitchMin, this.pitchMax);
			
			currentAudioSource.clip = clip;
			
			// A blend of 1 makes the source fully 3D, so the attenuation distances set above
			// apply; 0 makes it fully 2D.
			currentAudioSource.spatialBlend = is3DSound ? 1f : 0f;
			
			if(!isLooping )
            {	
				StartCoroutine(PlaySFX());
			}
            else
            {
				PlayLoopingSFX();
			}
		}
	}
	
	public void Stop()
    {
		if( currentAudioSource != null )
		{
			SoundManager.Instance.DespawnAudioSource( currentAudioSource );
			currentAudioSource = null;
		}
		
		// Also ends a running PlaySFX coroutine, so the one-shot timer of a previous clip cannot
		// later call Stop on a newer one.
		StopAllCoroutines();
        isPaused = false;
	}
	
	private void PlayLoopingSFX()
	{
		currentAudioSource.Play();
	}
	
	private IEnumerator PlaySFX()
    {
        if (currentAudioSource != null && currentAudioSource.clip != null)
        {
            // Play sound effect
            currentAudioSource.PlayOneShot(currentAudioSource.clip);

            // Wait for sound effect to finish playing
            float pitch = Mathf.Abs(currentAudioSource.pitch);
            // The clip's duration is scaled by pitch, so a 2 s clip at pitch 0.5 is waited on for
            // 4 s; a pitch of 0 falls back to the plain clip length.
            float timer = pitch > 0f ? currentAudioSource.clip.length / pitch : currentAudioSource.clip.length;
            while (timer > 0.0f)
            {
                yield return null;
                // Uses unscaled time, so Time.timeScale does not stretch the wait, and frames
                // spent paused are not counted.
                if (!isPaused)
                {
                    timer -= Time.unscaledDeltaTime;
                }
            }
        }

        Stop();
	}

    public void Pause()
    {
        if (!isPaused)
        {
            if (currentAudioSource != null)
            {
                currentAudioSource.Pause();
            }
            isPaused = true;
        }
    }

    public void Resume()
    {
        if (isPaused)
        {
            if (currentAudioSource != null)
            {
                currentAudioSource.UnPause();
            }
            isPaused = false;
        }
    }

    // Sound Pack stuff
    protected void OnSoundPackLoaded(SoundPackBase soundPack)
    {
        // First restore our SFX List and Volume
        RestoreOriginalSoundClips();

        // Apply the new Sound Pack
        ApplySoundPack(soundPack);
    }

    protected void OnSoundPackUnloaded(SoundPackBase soundPack)
    {
        // Just put back our Sound List and Volume
        RestoreOriginalSoundClips();
    }

    protected void ApplySoundPack(SoundPackBase soundPack)
    {
        // Saves the current values before any swap; if the pack has no clips for soundPackKey, the
        // list stays unchanged but is still recorded as the original.
        originalVolume = this.volume;
        originalSfxList = this.sfxList;

        // Replace with values from the SoundPack
        if (soundPack != null)
        {
            AudioClip[] clips = soundPack.GetClips(soundPackKey);
            if (clips != null)
            {
                // Copy in our swapped values
                sfxList = new AudioParams[clips.Length];
                volume = soundPack.volume;

                // Rebuild the audio params array
                for (int no = 0; no < clips.Length; ++no)
                {
                    sfxList[no] = new AudioParams();
                    sfxList[no].audioclip = clips[no];
                    // Clips from a pack are all weighted equally.
                    sfxList[no].weight = 1.0f;
                }
            }
        }    
    }

    protected void RestoreOriginalSoundClips()
    {
        // Only restores after a pack was applied, then clears the saved list so a second restore
        // does nothing.
        if (originalSfxList != null)
        {
            volume = originalVolume;
            sfxList = originalSfxList;

            originalSfxList = null;
        }
    }
}
