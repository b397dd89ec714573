/*
 * Drives the pre-game countdown. While the game state is anything but RUNNING, it shows each whole
 * second, with sprites and voice cues for 3, 2 and 1. Once the state is RUNNING again, it plays
 * the go cue and text, then deactivates itself. OnGameStateChanged reactivates it for the first
 * countdown and after a revive.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CountdownLabel : MonoBehaviour
{
	private void Start()
	{
		this.animator = base.GetComponent<Animator>();
		if (this.GoText != null)
		{
			this.GoTextAnimator = this.GoText.GetComponent<Animator>();
		}
		GameManager.Instance.OnGameStateChanged += this.OnGameStateChanged;
	}

	private void Update()
	{
		// countdownStarted latches true once a non-running state is seen, so the go branch runs
		// only after a countdown.
		bool countingDown = GameManager.Instance.CurrentGameState != GameManager.GameState.RUNNING;
		if (this.countdownStarted || countingDown)
		{
			this.countdownStarted = true;
			if (countingDown)
			{
				// Remaining time is rounded up, so 2.3 seconds shows 3, and work happens only when
				// that whole number changes.
				int secondsLeft = Mathf.CeilToInt(GameManager.Instance.CountdownTime);
				if (secondsLeft != this.displayedTime)
				{
					this.displayedTime = secondsLeft;
					if (this.countdownImg != null)
					{
						if (secondsLeft <= 3)
						{
							this.countdownImg.gameObject.SetActive(true);
							switch (this.displayedTime)
							{
							case 3:
								this.countdownImg.sprite = this.sprite3;
								// Reaching 3 sets displayGo, which later lets the Go text show.
								this.displayGo = true;
								break;
							case 2:
								this.countdownImg.sprite = this.sprite2;
								break;
							case 1:
								this.countdownImg.sprite = this.sprite1;
								break;
							}
						}
						else
						{
							this.countdownImg.gameObject.SetActive(false);
						}
					}
					this.animator.Play(string.Empty);
					this.animator.Play("Countdown");
					switch (this.displayedTime)
					{
					case 3:
						this.PlayCue(this.vox3);
						break;
					case 2:
						this.PlayCue(this.vox2);
						break;
					case 1:
						this.PlayCue(this.vox1);
						break;
					}
				}
			}
			else
			{
				this.PlayCue(this.voxGo);
				if (this.GoText != null && this.GoTextAnimator != null)
				{
					this.GoText.SetActive(true);
					this.GoTextAnimator.Play(string.Empty);
					this.GoTextAnimator.Play("GoTextAnimation");
				}
				// Clears the PayToRevive time-scale group as play resumes.
				TimeScaleManager.ClearTimeScale(TimeScaleGroup.PayToRevive);
			}
		}
		if (this.GoText != null)
		{
			this.GoText.SetActive(this.displayGo && !countingDown);
		}
		// Deactivating the object when running stops Update, so the go branch runs once per
		// countdown.
		base.gameObject.SetActive(countingDown);
	}

	private void OnGameStateChanged(GameManager.GameState oldState, GameManager.GameState newState)
	{
		if (!this.countdownStarted || oldState == GameManager.GameState.REVIVE)
		{
			base.gameObject.SetActive(newState == GameManager.GameState.COUNTDOWN);
		}
	}

	private void PlayCue(SoundCue soundCue)
	{
		// Only one voice cue instance exists at a time; the previous one is destroyed before the
		// next is spawned.
		if (this.playingCue != null)
		{
			UnityEngine.Object.Destroy(this.playingCue.gameObject);
			this.playingCue = null;
		}
		this.playingCue = UnityEngine.Object.Instantiate<SoundCue>(soundCue);
		this.playingCue.Play();
	}

	protected Animator animator;

	public Image countdownImg;

	public Sprite sprite1;

	public Sprite sprite2;

	public Sprite sprite3;

	public GameObject GoText;

	protected Animator GoTextAnimator;

	public SoundCue vox3;

	public SoundCue vox2;

	public SoundCue vox1;

	public SoundCue voxGo;

	protected int displayedTime = -1;

	protected Text countdownText;

	protected bool countdownStarted;

	protected bool displayGo;

	protected SoundCue playingCue;
}
