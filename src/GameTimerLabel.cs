/*
 * Shows the mission timer as a minutes and seconds label and plays countdown voice cues. Update
 * runs every frame: it works out a blink alpha, colours the label and icon red with that alpha in
 * endless dasher mode near the end of the timer (white otherwise), then formats GameManager's
 * MissionTimer. When the timer rounded up to whole seconds changes, endless dasher mode picks a
 * cue for that second. PlayCues destroys the clones from the previous call before spawning fresh
 * copies, so only one set of cues plays at a time.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI element that displays the game timer.
/// </summary>
public class GameTimerLabel : HUDElement 
{
	public Image timerIcon;

    /// <summary>
    /// Fetched from the same GameObject in Start; while it is null, Update does nothing.
    /// </summary>
    private Text label;

    /// <summary>
    /// The last whole-second value seen, rounded up; cues fire only when it changes, so each
    /// second's cue plays once rather than every frame.
    /// </summary>
    private int displayedTime;

    public SoundCue vox20SecondsLeftCue;
    public SoundCue vox15SecondsLeftCue;
    public SoundCue vox10SecondsLeftCue;
    public SoundCue vox6To9SecondsLeftCue;
    public SoundCue vox5SecondsLeftCue;
    public SoundCue vox3SecondsLeftCue;
    public SoundCue vox2SecondsLeftCue;
    public SoundCue vox1SecondsLeftCue;
    public SoundCue vox0SecondsLeftCue;
    public SoundCue timeUpCue;

    // The sound cues currently playing (so we can destroy them when we start playing another cue).
    protected SoundCue[] playingCues;

    // Time when timer changes colour as a time alert
    public float alertTime = 10f;

    private float blinkSpeedMultiplier = 10.0f;
    private float alpha = 1f;

    protected override void Start()
    {
        base.Start();
        this.label = GetComponent<Text>();

    }
    void Update()
    {
        if (this.label != null && GameManager.Instance != null)
        {
            // calc periodic alpha for text
            if (GameManager.Instance.CurrentGameState != GameManager.GameState.MISSION_COMPLETE)
            {
                // Sine of time lies in -1..1 and the next line maps it to 0..1, with a period of
                // 2π/10, about 0.63 seconds.
                alpha = Mathf.Sin(Time.time * blinkSpeedMultiplier);
                alpha = (alpha + 1) / 2;

                // The floor keeps the blinking label from fully vanishing, so alpha stays within
                // 0.25..1.
                if (alpha < 0.25f)
                {
                    alpha = 0.25f;
                }
            }
            
            // alert - turn to red-blinking-dashed only in case of endless dashing & less than 10 seconds left
            if (Level.Instance != null && Level.Instance.GameMode == GameMode.ENDLESS_DASHER &&
                GameManager.Instance.MissionTimer < alertTime && 
                GameManager.Instance.MissionTimer > 0.0f)
            {    
                // Only this branch uses alpha; once the mission is complete, alpha stops updating
                // and keeps its last value.
                this.label.color = new Color(1, 0, 0, alpha);
                
            }
            else
            {                
                this.label.color = Color.white;
            }

            // The icon always copies the label's colour, including the blink.
            timerIcon.color = this.label.color;

            if (GameManager.Instance.MissionTimer >= 0.0f)
            {
                float totalSeconds = GameManager.Instance.MissionTimer;
                // Example: 75.5 seconds gives minutes 1 and seconds 15.5, shown as "01:15.50".
                int minutes = (int)(totalSeconds / 60);
                float seconds = totalSeconds - (minutes * 60);
                this.label.text = string.Format("{0:00}:{1:00.00}", minutes, seconds);

                // Rounding up means the value becomes 10 as soon as the timer drops from just
                // above 10 to 10 or below, so the "10" cue fires at that moment.
                int t = Mathf.CeilToInt(totalSeconds);

                if (t != displayedTime)
                {
                    displayedTime = t;
                    if (Level.Instance.GameMode == GameMode.ENDLESS_DASHER)
                    {
                        switch (this.displayedTime)
                        {
                            case 20:
                                PlayCues(new SoundCue[] { this.vox20SecondsLeftCue });
                                break;
                            case 15:
                                PlayCues(new SoundCue[] { this.vox15SecondsLeftCue });
                                break;
                            case 10:
                                PlayCues(new SoundCue[] { this.vox10SecondsLeftCue });
                                break;
                            // Seconds 6 to 9 share one cue, replayed on each of those seconds.
                            case 9:
                            case 8:
                            case 7:
                            case 6:
                                PlayCues(new SoundCue[] { this.vox6To9SecondsLeftCue });
                                break;
                            case 5:
                                PlayCues(new SoundCue[] { this.vox5SecondsLeftCue });
                                break;
                            case 3:
                                PlayCues(new SoundCue[] { this.vox3SecondsLeftCue });
                                break;
                            case 2:
                                PlayCues(new SoundCue[] { this.vox2SecondsLeftCue });
                                break;
                            case 1:
                                PlayCues(new SoundCue[] { this.vox1SecondsLeftCue });
                                break;
                            case 0:
                                // At zero, two cues start together and both go into playingCues.
                                PlayCues(new SoundCue[] { this.vox0SecondsLeftCue, this.timeUpCue });
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Play an array of cues.
    /// </summary>
    /// <param name="soundCues">The cues to play.</param>
    private void PlayCues(SoundCue[] soundCues)
    {
        // Stop any playing cues and destroy them.
        if (this.playingCues != null)
        {
            foreach (SoundCue cue in this.playingCues)
            {
                // These are the clones made by the previous call, so a new cue cuts off any cue
                // still playing.
                Destroy(cue.gameObject);
            }
        }

        // Instantiate the copy of the cues to play and then call play.
        this.playingCues = new SoundCue[soundCues.Length];

        for (int c = 0, len = soundCues.Length; c < len; c++)
        {
            // The inspector-assigned cues are copied, so the destroy step above only ever removes
            // clones, never the originals.
            this.playingCues[c] = Instantiate(soundCues[c]);
            this.playingCues[c].Play();
        }
    }
}
