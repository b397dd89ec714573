/*
 * Base class for sound packs. Each pack names a SoundPackType and holds a list of clip sets keyed
 * by string. A static registry keeps at most one active pack per type. Switching the active pack
 * fires per-type unloaded callbacks for the old pack and loaded callbacks for the new one. Entries
 * are looked up case-insensitively. For editor previews, a random clip is played through a single
 * shared SoundCue.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public delegate void SoundPackChanged(SoundPackBase soundPack);
public abstract class SoundPackBase : MonoBehaviour {

	public abstract SoundPackTypes SoundPackType { get; }
	public abstract string[] SoundPackKeys { get; }

	public float volume = 1.0f;

	[SerializeField, HideInInspector] protected List<SoundPackEntry> entries = new List<SoundPackEntry>();
	public List<SoundPackEntry> SoundPackEntries { get { return entries; } }

	private static Dictionary<SoundPackTypes, SoundPackChanged> OnSoundPackLoadedDict = new Dictionary<SoundPackTypes, SoundPackChanged>();
	private static Dictionary<SoundPackTypes, SoundPackChanged> OnSoundPackUnloadedDict = new Dictionary<SoundPackTypes, SoundPackChanged>();

	protected static Dictionary<SoundPackTypes, SoundPackBase> activeSoundPacks = new Dictionary<SoundPackTypes, SoundPackBase>();

	private static SoundCue previewCue = null;
	public static SoundCue PreviewCue { get { return previewCue; } }

	public bool IsActive {
		get {
			// Deactivation leaves the key in place with a null value, so IsActive also has to
			// compare the stored pack.
			return activeSoundPacks.ContainsKey(SoundPackType) && activeSoundPacks[SoundPackType] == this;
		}
	}

	public void SetAsActiveSoundPack(bool active) {
		if(active && !IsActive) {
			// Deactivating the old pack first means its unloaded callbacks run before the new
			// pack's loaded callbacks.
			if(activeSoundPacks.ContainsKey(SoundPackType) && activeSoundPacks[SoundPackType] != null) {
				activeSoundPacks[SoundPackType].SetAsActiveSoundPack(false);
			}

			activeSoundPacks[SoundPackType] = this;

			if(OnSoundPackLoadedDict.ContainsKey(SoundPackType) && OnSoundPackLoadedDict[SoundPackType] != null) {
				OnSoundPackLoadedDict[SoundPackType](this);
			}
		} else if(!active && IsActive) {
			if(OnSoundPackUnloadedDict.ContainsKey(SoundPackType) && OnSoundPackUnloadedDict[SoundPackType] != null) {
				OnSoundPackUnloadedDict[SoundPackType](this);
			}

			// The slot is set to null, not removed. ContainsKey stays true for this type
			// afterwards.
			activeSoundPacks[SoundPackType] = null;
		}
	}

	public SoundPackEntry GetEntry(string key) {
		foreach(SoundPackEntry entry in entries) {
			// Returns the first match, so if keys collide, later entries are never reached.
			if(entry.key.Equals(key, StringComparison.OrdinalIgnoreCase)) {
				return entry;
			}
		}
		return null;
	}

	public AudioClip[] GetClips(string key) {
		SoundPackEntry entry = GetEntry(key);
		if(entry != null) {
			return entry.clips;
		}
		return null;
	}

	/// <summary>
	/// Preview the sounds as configured to the slider. This shouldn't be used in runtime
	/// and is a meant only as an editor debug tool.
	/// </summary>
	public void PlayPreviewSound() {
		if(previewCue != null) {
			previewCue.Stop();
		} else {
			// The prefab is loaded and instantiated only once. The instance is kept in the static
			// previewCue and reused for every preview.
			SoundCue prefab = Resources.Load<SoundCue>("PreviewSoundCue");
			if(prefab != null) {
				previewCue = Instantiate<SoundCue>(prefab);
			}
		}

		if(previewCue != null) {
			previewCue.sfxList = new SoundCue.AudioParams[1];
			previewCue.sfxList[0] = new SoundCue.AudioParams();
			previewCue.sfxList[0].weight = 1.0f;
			previewCue.volume = volume;

			const int trys = 5;
			int index = 0;
			bool foundSound = false;
			// Makes up to five random picks. An entry with no clips, or a null clip slot, leads to
			// another try. If all five fail, nothing plays.
			for(int i = trys; i > 0 && entries.Count > 0; --i) {
				index = UnityEngine.Random.Range(0, entries.Count);
				int returnRandomIndex = UnityEngine.Random.Range(0, entries[index].clips.Length);
				if(index >= 0 && index < entries.Count && returnRandomIndex >= 0 && returnRandomIndex < entries[index].clips.Length && entries[index].clips[returnRandomIndex] != null) {
					foundSound = true;
					previewCue.sfxList[0].audioclip = entries[index].clips[returnRandomIndex];
					break;
				}
			}

			if(foundSound) {
				previewCue.Play();
			}
		}
	}

	public static void StopPreviewSound() {
		if(previewCue != null && previewCue.IsPlaying) {
			previewCue.Stop();
		}
	}

	public static void AddSoundPackLoadedCallback(SoundPackTypes soundPackType, SoundPackChanged callback) {
		// A null placeholder is stored first so the delegate arithmetic works on a missing key.
		// Removing before adding keeps any callback registered only once.
		if(!OnSoundPackLoadedDict.ContainsKey(soundPackType)) {
			OnSoundPackLoadedDict.Add(soundPackType, null);
		}

		OnSoundPackLoadedDict[soundPackType] -= callback;
		OnSoundPackLoadedDict[soundPackType] += callback;

		if(activeSoundPacks.ContainsKey(soundPackType)) {
			// Late subscribers are called at once with the current pack. Because deactivation
			// leaves a null slot, this value can be null.
			callback(activeSoundPacks[soundPackType]);
		}
	}

	public static void RemoveSoundPackLoadedCallback(SoundPackTypes soundPackType, SoundPackChanged callback) {
		if(!OnSoundPackLoadedDict.ContainsKey(soundPackType)) {
			OnSoundPackLoadedDict.Add(soundPackType, null);
		}

		OnSoundPackLoadedDict[soundPackType] -= callback;
	}

	public static void AddSoundPackUnloadedCallback(SoundPackTypes soundPackType, SoundPackChanged callback) {
		if(!OnSoundPackUnloadedDict.ContainsKey(soundPackType)) {
			OnSoundPackUnloadedDict.Add(soundPackType, null);
		}

		OnSoundPackUnloadedDict[soundPackType] -= callback;
		OnSoundPackUnloadedDict[soundPackType] += callback;
	}

	public static void RemoveSoundPackUnloadedCallback(SoundPackTypes soundPackType, SoundPackChanged callback) {
		if(!OnSoundPackUnloadedDict.ContainsKey(soundPackType)) {
			OnSoundPackUnloadedDict.Add(soundPackType, null);
		}

		OnSoundPackUnloadedDict[soundPackType] -= callback;
	}

	[Serializable]
	public class SoundPackEntry {
		public string key;
		public AudioClip[] clips;
	}
}
