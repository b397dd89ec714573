/*
 * Plays pooled sound cues in Unity through a single static Instance, which spawns each SoundCue
 * from a pool, plays it in a coroutine and despawns it once it stops playing.
 * SpawnAudioSourceForCue records each spawned AudioSource against its cue, so the static
 * SoundVolume setter can rescale every recorded source and PauseAllSounds and ResumeAllSounds can
 * reach every cue. Awake sets Instance and subscribes to LevelLoader.OnStartLoad. When a level
 * load starts, that handler stops and despawns all tracked cue instances and then unsubscribes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic; 

public class SoundManager : MonoBehaviour
{    
	protected static float soundVolume = 1.0F;
	public static float SoundVolume
	{
		get { return soundVolume; }
		set 
		{ 
			soundVolume = value;
			if(Instance != null)
			{
				foreach(KeyValuePair<AudioSource, SoundCue> kvp in Instance.audioSourceDict)
				{
					// Each source's volume is its cue's own volume scaled by the global level; for
					// example, a cue volume of 0.5 with SoundVolume 0.8 gives 0.4.
					kvp.Key.volume = kvp.Value.volume * soundVolume;
				}
			}
		}
	}

	public static SoundManager Instance { get; protected set; }

	public AudioSource audioSourcePrefab;
	
	/// <summary>
	/// Maps each spawned source to the cue it serves, and DespawnAudioSource removes the entry.
	/// </summary>
	protected Dictionary<AudioSource, SoundCue> audioSourceDict = new Dictionary<AudioSource, SoundCue>();
	/// <summary>
	/// Holds the largest minimum pool size requested per cue prefab, so the pool only grows by the
	/// difference.
	/// </summary>
	protected Dictionary<SoundCue, int> soundCuePoolMinCountDict = new Dictionary<SoundCue, int>();
	/// <summary>
	/// Holds cues started by PlayCueAndWaitForFinish that have not yet been despawned.
	/// </summary>
	protected List<SoundCue> activeSoundCueInstances = new List<SoundCue>();
	
	public static string AudioPoolName
	{
		get { return "AudioSources"; }
	}
	
	public static PrefabSpawnPool AudioPool
	{
		get { return PrefabSpawnPool.GetSpawnPool(AudioPoolName); }
	}
	
	public static string SoundCuePoolName
	{
		get { return "SoundCues"; }
	}
	
	public static PrefabSpawnPool SoundCuePool
	{
		get { return PrefabSpawnPool.GetSpawnPool(SoundCuePoolName); }
	}
	
    void Awake()
	{
		Instance = this;
		
		LevelLoader.OnStartLoad += OnStartLoad;
    }
	
	protected void StopAllActiveSoundCueInstances()
	{
		// Stopping the coroutines first keeps their wait loops from despawning cues again after
		// this method has despawned them and cleared the list.
		StopAllCoroutines();
		
		for(int i = 0; i < activeSoundCueInstances.Count; i++)
		{
			if(activeSoundCueInstances[i] != null)
			{
				activeSoundCueInstances[i].Stop();
				
				PrefabSpawnPool.DespawnFromPool(SoundCuePoolName, activeSoundCueInstances[i].transform);
			}
		}
		
		activeSoundCueInstances.Clear();
	}
	
	void Start() 
    {
	}
	
	static void OnStartLoad()
	{
		if(Instance != null)
		{
			Instance.StopAllActiveSoundCueInstances();
		}
		
		// Because it unsubscribes, the handler runs once per subscription, and it is added again
		// only when another SoundManager awakes.
		LevelLoader.OnStartLoad -= OnStartLoad;
	}
	
	public void EnsureSoundCueExistsInPool(SoundCue cuePrefab, int minNumInPool = 1)
	{
		if(SoundCuePool != null && cuePrefab != null)
		{
			int currentMinNumInPool = 0;
			
			if(soundCuePoolMinCountDict.ContainsKey(cuePrefab))
			{
				currentMinNumInPool = soundCuePoolMinCountDict[cuePrefab];
			}
			
			// For example, an earlier request of 2 followed by a request of 5 grows the pool by 3
			// and stores 5, and a later request of 1 changes nothing.
			if(currentMinNumInPool < minNumInPool)
			{
				soundCuePoolMinCountDict[cuePrefab] = minNumInPool;
				
				SoundCuePool.AdjustPoolSize(cuePrefab.transform, minNumInPool - currentMinNumInPool, null, true);
			}
		}
	}
	
	public AudioSource SpawnAudioSourceForCue(SoundCue cue)
	{
		Transform audioSrcParent = AudioPool.Spawn(audioSourcePrefab.transform, Vector3.zero, Quaternion.identity);
		AudioSource audioSrc = audioSrcParent.GetComponent<AudioSource>();
		
		// Only the global level is applied here, since the cue's own volume is multiplied in only
		// by the SoundVolume setter.
		audioSrc.volume = SoundVolume;
		
		// A source still in the dictionary went back to the pool without DespawnAudioSource, so
		// its entry is pointed at the new cue.
		if(audioSourceDict.ContainsKey(audioSrc))
		{
			Debug.LogWarning("Reusing Audio Source that wasn't despawned");
			audioSourceDict[audioSrc] = cue;
		}
		else
		{
			audioSourceDict.Add(audioSrc, cue);
		}
		
		return audioSrc;
	}
	
	public void DespawnAudioSource(AudioSource audioSource)
	{
		if(audioSource != null)
		{
			audioSource.Stop();
			
			if(audioSourceDict != null)
			{
				audioSourceDict.Remove(audioSource);
			}
			
			PrefabSpawnPool.DespawnFromPool("AudioSources", audioSource.transform);
		}
	}
	
	/// <summary>
	/// Returns at once with the cue, or with null for a null prefab, and the cue despawns itself
	/// when it finishes.
	/// </summary>
	public SoundCue PlayPooledCue(SoundCue cuePrefab, Transform parent = null, Vector3 offset = default(Vector3))
	{
		SoundCue cue = PrepareToPlayPooledCue(cuePrefab, parent, offset);
		
		StartCoroutine(PlayCueAndWaitForFinish(cue));
		
		return cue;
	}
	
    /// <summary>
    /// A caller that yields on this resumes only after the cue has finished and been despawned.
    /// </summary>
    public IEnumerator PlayPooledCueAndWait(SoundCue cuePrefab, Transform parent = null, Vector3 offset = default(Vector3))
	{
		SoundCue cue = PrepareToPlayPooledCue(cuePrefab, parent, offset);
		
		yield return StartCoroutine(PlayCueAndWaitForFinish(cue));
	}
	
	protected SoundCue PrepareToPlayPooledCue(SoundCue cuePrefab, Transform parent = null, Vector3 offset = default(Vector3))
	{
		if(cuePrefab == null)
		{
			return null;
		}
		
		Transform cueParent = SoundCuePool.Spawn(cuePrefab.transform, Vector3.zero, Quaternion.identity);
		SoundCue cue = cueParent.GetComponent<SoundCue>();
		
		if(parent != null)
		{
			cueParent.parent = parent;   
		}
		else
		{
			// Without a parent, the cue hangs under the manager, and the offset is always local to
			// the chosen parent.
			cueParent.parent = transform;
		}
		cueParent.localPosition = offset;
		
		return cue;
	}
	
	public void PauseAllSounds()
	{
		foreach(KeyValuePair<AudioSource, SoundCue> kvp in audioSourceDict)
		{
			if(kvp.Value != null)
			{
				kvp.Value.Pause();
			}
		}
	}
	
	public void ResumeAllSounds()
	{
		foreach(KeyValuePair<AudioSource, SoundCue> kvp in audioSourceDict)
		{
			if(kvp.Value != null)
			{
				kvp.Value.Resume();
			}
		}
	}
	
	protected IEnumerator PlayCueAndWaitForFinish(SoundCue cue)
	{
		if(cue == null)
		{
			yield break;
		}
		
		activeSoundCueInstances.Add(cue);
		cue.Play();
		
		// Wait until the end of frame, since it is possible that the cue plays and terminates
		// all within the same frame, which causes the spawn-pool not to be able to despawn it.
		do
		{
			yield return new WaitForEndOfFrame();
		}
		while(cue != null && cue.IsPlaying == true);
		
		// The cue may have been destroyed while waiting, in which case there is nothing to stop or
		// despawn.
		if(cue != null)
		{
			cue.Stop();
			
			PrefabSpawnPool.DespawnFromPool(SoundCuePoolName, cue.transform);
			activeSoundCueInstances.Remove(cue);
		}
	}
	
	public static void ToggleMute()
	{
		// Any positive level mutes, and unmuting always restores 1 rather than the previous level.
		SoundVolume = (soundVolume > 0) ? 0 : 1;
	}
	
	public static void SetMuted(bool muted)
	{
		SoundVolume = (muted ? 0 : 1);
	}
}
