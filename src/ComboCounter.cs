/*
 * Shows the player's combo count on the HUD as up to three sprite digits once it reaches
 * minimumComboCount, after subscribing to the player's OnComboCountChanged when the player spawns.
 * Each change of count either shows the counter, or bumps it with an Increase animation and any
 * matching threshold popup. When the count drops below the minimum, it plays a Break or Hide
 * animation and turns the digits off after that clip's length through a delayed invoke.
 * displayedCount holds the last count received, and SetVisible reads it, so it must still hold the
 * old count while a break is shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ComboCounter : HUDElement
{
	protected override void Start()
	{
		base.Start();
		if (this.comboPopups != null && this.comboPopupComponent != null)
		{
			// One SoundCue instance is created for each distinct sound prefab and shared by every
			// popup entry that names it, parented under this HUD element at its local origin.
			Dictionary<SoundCue, SoundCue> soundInstances = new Dictionary<SoundCue, SoundCue>();
			for (int i = 0; i < this.comboPopups.Length; i++)
			{
				if (this.comboPopups[i].sound != null)
				{
					if (!soundInstances.ContainsKey(this.comboPopups[i].sound))
					{
						soundInstances[this.comboPopups[i].sound] = (UnityEngine.Object.Instantiate(this.comboPopups[i].sound, Vector3.zero, Quaternion.identity) as SoundCue);
						soundInstances[this.comboPopups[i].sound].transform.parent = base.transform;
						soundInstances[this.comboPopups[i].sound].transform.localPosition = Vector3.zero;
					}
					this.comboPopups[i].soundInst = soundInstances[this.comboPopups[i].sound];
				}
			}
		}
		if (this.comboBreakCue != null && this.comboBreakCueInst == null)
		{
			// The break cue is instantiated only while no instance exists, and is parented at the
			// local origin like the popup sounds.
			this.comboBreakCueInst = (UnityEngine.Object.Instantiate(this.comboBreakCue, Vector3.zero, Quaternion.identity) as SoundCue);
			this.comboBreakCueInst.transform.parent = base.transform;
			this.comboBreakCueInst.transform.localPosition = Vector3.zero;
		}
		// The counter starts hidden, with the split halves off as well.
		this.SetVisible(false, false);
	}

	protected override void OnPlayerSpawned(PlayerController player)
	{
		base.OnPlayerSpawned(player);
		player.OnComboCountChanged += this.OnComboCountChanged;
	}

	/// <summary>
	/// Receives the player's new combo count; tookDamage matters only when the count falls below
	/// minimumComboCount, where it picks the Break path over the Hide path.
	/// </summary>
	private void OnComboCountChanged(int newCount, bool tookDamage)
	{
		if (newCount >= this.minimumComboCount)
		{
			// A repeated report of the same qualifying count changes nothing apart from storing it
			// again.
			if (newCount != this.displayedCount)
			{
				// Cancels a hide still pending from an earlier drop, so a combo that resumes isn't
				// switched off while it is shown.
				base.CancelInvoke("DelayedHide");
				// onesDigit.enabled acts as the "currently shown" flag; a count climbing back from
				// below the minimum is a first appearance too, as a cancelled hide leaves the digits
				// enabled. On the first appearance only Show plays, so no threshold popup fires for
				// that count.
				if (!this.onesDigit.enabled || this.displayedCount < this.minimumComboCount)
				{
					this.SetVisible(true, false);
					this.PlayAnimation(this.animator, "Show");
				}
				else
				{
					if (this.comboPopups != null)
					{
						// Only the first entry whose threshold equals the new count exactly is
						// used, so a count that jumps past a threshold shows no popup.
						for (int i = 0; i < this.comboPopups.Length; i++)
						{
							if (this.comboPopups[i].threshold == newCount)
							{
								if (this.comboPopupTextQuad != null)
								{
									GraphicsUtils.SetSpriteWithRelativeSize(this.comboPopupTextQuad, this.comboPopups[i].textSprite);
								}
								if (this.comboPopupBGQuad != null)
								{
									GraphicsUtils.SetSpriteWithRelativeSize(this.comboPopupBGQuad, this.comboPopups[i].bgSprite);
								}
								// When the toasty controller is enabled and reports this tier
								// index as reached, the popup sound is skipped, but the sprites
								// and animation still play.
								bool toastyTierReached = this.toastyController != null && this.toastyController.IsToastyEnabled && this.toastyController.ComboTierReached(i);
								if (!toastyTierReached && this.comboPopups[i].soundInst != null)
								{
									this.comboPopups[i].soundInst.Play();
								}
								this.PlayAnimation(this.comboPopupComponent, this.comboPopups[i].animClip.name);
								break;
							}
						}
					}
					this.PlayAnimation(this.animator, "Increase");
				}
				// Digits come from place value: 347 gives ones 7, tens 4 and hundreds 3. A count
				// of 1000 or more shows only its last three digits, and digitSprites is indexed by
				// digit value 0 to 9.
				this.tensDigit.enabled = (newCount >= 10);
				this.hundredsDigit.enabled = (newCount >= 100);
				int ones = newCount % 10;
				int tens = newCount % 100 / 10;
				int hundreds = newCount % 1000 / 100;
				this.onesDigit.sprite = this.digitSprites[ones];
				this.onesDigitLeftHalf.sprite = this.digitSprites[ones];
				this.onesDigitRightHalf.sprite = this.digitSprites[ones];
				this.tensDigit.sprite = this.digitSprites[tens];
				this.tensDigitLeftHalf.sprite = this.digitSprites[tens];
				this.tensDigitRightHalf.sprite = this.digitSprites[tens];
				this.hundredsDigit.sprite = this.digitSprites[hundreds];
				this.hundredsDigitLeftHalf.sprite = this.digitSprites[hundreds];
				this.hundredsDigitRightHalf.sprite = this.digitSprites[hundreds];
			}
		}
		else if (this.displayedCount >= this.minimumComboCount)
		{
			if (tookDamage)
			{
				// On a damage break the whole digits hide and the split halves show instead, sized
				// by displayedCount, which still holds the broken combo's count because it is
				// updated only at the end of this method.
				this.SetVisible(false, true);
				this.PlayAnimation(this.animator, "Break");
				this.PlayAnimation(this.breakComponent, "Break");
				// DelayedHide waits out the break clip's length so the split halves stay up until
				// the animation ends.
				base.Invoke("DelayedHide", this.digitsBreakAnimation.length);
				if (this.comboBreakCueInst != null)
				{
					this.comboBreakCueInst.Play();
				}
			}
			else
			{
				// Without damage the digits stay enabled while Hide plays, until DelayedHide turns
				// them off.
				this.PlayAnimation(this.animator, "Hide");
				base.Invoke("DelayedHide", this.digitsHideAnimation.length);
			}
		}
		this.displayedCount = newCount;
	}

	private void DelayedHide()
	{
		this.SetVisible(false, false);
	}

	/// <summary>
	/// visible drives the three whole digits and splitsVisible drives the halves; the tens and
	/// hundreds halves also need displayedCount of at least 10 or 100, so a count of 7 shows only
	/// the ones halves.
	/// </summary>
	private void SetVisible(bool visible, bool splitsVisible)
	{
		this.onesDigit.enabled = visible;
		this.tensDigit.enabled = visible;
		this.hundredsDigit.enabled = visible;
		this.onesDigitLeftHalf.enabled = splitsVisible;
		this.onesDigitRightHalf.enabled = splitsVisible;
		this.tensDigitLeftHalf.enabled = (this.displayedCount >= 10 && splitsVisible);
		this.tensDigitRightHalf.enabled = (this.displayedCount >= 10 && splitsVisible);
		this.hundredsDigitLeftHalf.enabled = (this.displayedCount >= 100 && splitsVisible);
		this.hundredsDigitRightHalf.enabled = (this.displayedCount >= 100 && splitsVisible);
	}

	private void PlayAnimation(Animator animController, string name)
	{
		// Every animation here goes through this helper, which calls Play with an empty state name
		// before the requested state.
		animController.Play(string.Empty);
		animController.Play(name);
	}

	public Animator animator;

	public Sprite[] digitSprites;

	public Image onesDigit;

	public Image tensDigit;

	public Image hundredsDigit;

	public ImageSplit onesDigitLeftHalf;

	public ImageSplit onesDigitRightHalf;

	public ImageSplit tensDigitLeftHalf;

	public ImageSplit tensDigitRightHalf;

	public ImageSplit hundredsDigitLeftHalf;

	public ImageSplit hundredsDigitRightHalf;

	public Animator breakComponent;

	public AnimationClip digitsBreakAnimation;

	public AnimationClip digitsHideAnimation;

	public Animator comboPopupComponent;

	public Image comboPopupTextQuad;

	public Image comboPopupBGQuad;

	public ComboThresholdPopupConfig[] comboPopups;

	public int minimumComboCount = 2;

	public SoundCue comboBreakCue;

	protected SoundCue comboBreakCueInst;

	public ToastyController toastyController;

	protected int displayedCount;
}
