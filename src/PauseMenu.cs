/*
 * Pause overlay that is visible only while the game state is PAUSED, offering resume, music and
 * sound mute toggles, and quit to menu. Start sets the quit button's visibility and subscribes to
 * game state changes. It then runs the handler once so the initial visibility matches the current
 * state. Mute labels turn red when the matching volume is exactly zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour
{
    public Text musicButtonText;
    public Text soundButtonText;
    public Button quitButton;

    void Start()
    {
        if (quitButton != null)
        {
            // Quit is shown only for an account with an ID above zero that has already seen the
            // main hub tutorial.
            if (AccountManager.Instance.AccountID > 0 && TutorialManager.HasTutorialShown(TutorialId.MainUIHub))
            {
                quitButton.gameObject.SetActive(true);
            }
            else
            {
                quitButton.gameObject.SetActive(false);
            }
        }

		GameManager.Instance.OnGameStateChanged += OnGameStateChanged;
		OnGameStateChanged(GameManager.Instance.CurrentGameState, GameManager.Instance.CurrentGameState);
		UpdateToggleTextColor();
    }

	private void OnGameStateChanged(GameManager.GameState oldState, GameManager.GameState newState)
	{
		// Reads the manager's current state, so both arguments are ignored; any state other than
		// PAUSED hides the menu.
		gameObject.SetActive(GameManager.Instance.CurrentGameState == GameManager.GameState.PAUSED);
	}

    public void OnGUI()
    {
        // Escape resumes the game, the same as the resume button.
        if (Event.current.type == EventType.keyDown && Event.current.keyCode == KeyCode.Escape)
        {
            OnResumeTouched();
        }
    }

    public void OnResumeTouched()
    {
        GameManager.Instance.UnpauseGame();
    }

    public void OnToggleMusicTouched()
    {
        MusicManager.ToggleMute();
        UpdateToggleTextColor();
    }

    public void OnToggleSoundTouched()
    {
        SoundManager.ToggleMute();
        UpdateToggleTextColor();
    }

    public void OnQuitTouched()
    {
        LevelLoader.LoadMenu(false);
    }

    protected void UpdateToggleTextColor()
    {
        if (musicButtonText != null)
        {
            if (MusicManager.MusicVolume == 0f)
            {
                musicButtonText.color = Color.red;
            }
            else
            {
                musicButtonText.color = Color.white;
            }
        }
        if (soundButtonText != null)
        {
            if (SoundManager.SoundVolume == 0f)
            {
                soundButtonText.color = Color.red;
            }
            else
            {
                soundButtonText.color = Color.white;
            }
        }
    }
}
