using UnityEngine;

/// <summary>
/// One combo popup of ComboCounter: shown when the combo count reaches threshold.
/// </summary>
[System.Serializable]
public class ComboThresholdPopupConfig
{
	public int threshold;
	public Sprite textSprite;
	public Sprite bgSprite;
	public AnimationClip animClip;
	public SoundCue sound;

	/// <summary>
	/// The spawned instance of sound that ComboCounter plays.
	/// </summary>
	[System.NonSerialized]
	public SoundCue soundInst;
}
