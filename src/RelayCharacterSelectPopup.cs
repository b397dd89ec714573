/*
 * Runs the relay character-select popup: the player picks a character for the relay level chosen
 * earlier, then launches it or cancels. Init saves the character that was selected on entry so
 * Cancel can restore it, loads relay data if it is missing, and subscribes to the list's selection
 * event. UpdateDisplay reads the level key that RelayModeWindow stored under
 * "SelectedRelayLevelKey" and redraws the list. Choosing a character writes it straight to
 * CharacterManager, so Go has to re-check readiness and availability before DoLoadLevel runs.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class RelayCharacterSelectPopup : BaseWindow
{
	public RelayCharacterList characterList;
	public Button goButton;

	protected string selectedLevelKey;
	protected CharacterJaltaria selectedCharacter;
	protected LevelDetails level;
	protected LevelLoader.ZoneDetails zone;

	/// <summary>
	/// Captured in Init so that HandleCancelClick can restore the selection this popup changed.
	/// </summary>
	protected CharacterJaltaria initialCharacter;


	public override void Init( BaseWindowFactory f, WindowStackEntry w, bool editorMode = false )
	{
		initialCharacter = CharacterManager.Instance.SelectedCharacter;
		// Go stays disabled until HandleCharacterSelected sees a valid pick.
		goButton.interactable = false;

        if (!StaticDataManager.IsDataLoaded("relayDb") )
        {
            RelayManager.LoadRelayData();
        }

		// Removing the handler before adding it means it is subscribed only once, even if Init
		// runs more than once.
		characterList.OnSelected -= HandleCharacterSelected;
		characterList.OnSelected += HandleCharacterSelected;

		characterList.Init( );

		base.Init( f, w, editorMode );
	}

	protected override void OnDestroy()
	{
		characterList.OnSelected -= HandleCharacterSelected;
		
		base.OnDestroy();
	}

    /// <summary>
    /// Reads the UI state stored for sceneKey. If there is no state, the key and level keep their
    /// old values. If there is state but no key, TryGetValue sets selectedLevelKey to null and
    /// level keeps its old value.
    /// </summary>
    protected void FetchData(string sceneKey)
    {
        Dictionary<string, string> prevState = UIStateManager.Instance.GetCurrentUIState(sceneKey);
        if (prevState != null)
        {
            if (prevState.TryGetValue("SelectedRelayLevelKey", out selectedLevelKey))
            {
                level = LevelLoader.GetLevelDetailsByKey(selectedLevelKey, AccountManager.LevelDifficulty.MAX_DIFF );
            }
        }
    }

	public override void UpdateDisplay(string sceneKey)
	{
		FetchData(sceneKey);

		// Before the first pick selectedCharacter is null, so no entry is passed as selected.
		characterList.UpdateList( CharacterManager.Instance.characters, selectedCharacter );

		base.UpdateDisplay(sceneKey);
	}
	
	public void HandleCharacterSelected(ListItemBase selectedItem)
	{
		CharacterListItem charListItem = selectedItem as CharacterListItem;
		if ( charListItem != null )
		{
			selectedCharacter = charListItem.Character;
			goButton.interactable = true;

			//So we don't clobber server stats, only request when changing
			if ( CharacterManager.Instance.SelectedCharacter != selectedCharacter)
			{
				CharacterManager.Instance.SelectedCharacter = selectedCharacter;

				// The setter can refuse the assignment, so the value is read back. The server
				// update is sent only when the new character actually took.
				if ( CharacterManager.Instance.SelectedCharacter == selectedCharacter )
				{
					ClientRequests.Instance.UpdateCharacter( CharacterManager.Instance.SelectedCharacter );
				}
				else
				{
                    // The assignment was refused, so the relay state is used to explain why.
                    RelayManager.RelayLevelState state = null;
                    RelayManager.GetCharacterAvailableForCurrentRelay(selectedCharacter.Meta.id, out state);

					//unclickable anyhow
					goButton.interactable = false;

                    // A score above 1 means the character was expended, and 1 or less means it
                    // died. For example, a score of 1 shows the died message. A null state moves
                    // on to the unlock check.
                    if (state != null && state.score > 1)
                    {
						MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("relay_error_charexpended", "Character has been expended!") );
					}
                    else if (state != null && state.score <= 1)
                    {
						MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("relay_error_chardied", "Character has died in this relay!") );
					}
					else if (!selectedCharacter.IsUnlocked)
                    {
						MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("relay_error_charlocked", "Character is not yet unlocked!") );
					}
					else
					{
						MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("relay_error_couldnotselectcharacter", "Character is unavailable!") );
					}
				}
			}

			ForceRefresh();
		}
	}

	/// <summary>
	/// Checks run in order: a level and a character exist, the level is ready in the current relay,
	/// the manager still holds this character, and the character is available. Only when every
	/// check passes is the level loaded. With both level and character null, the "select a
	/// character" message is shown.
	/// </summary>
	public void HandleGoClick()
	{	
		if ( level != null && selectedCharacter != null)
		{
            string error;
            if (RelayManager.GetLevelReadyToPlayInCurrentRelay(level.key, out error, selectedLevelKey))
            {
                // A mismatch here means the earlier assignment to the manager was refused.
                if (CharacterManager.Instance.SelectedCharacter == selectedCharacter)
                {
                    RelayManager.RelayLevelState state = null;

                    if (RelayManager.GetCharacterAvailableForCurrentRelay(CharacterManager.Instance.SelectedCharacter.Meta.id, out state))
                    {
                        //Usually clear the cached data on a new level load so the bot data and order is different
                        NPCController.ClearDeadlyBotCache();

                        DoLoadLevel();
					}
                    else if (state != null && state.score > 1)
                    {
						MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("relay_error_charexpended", "Character has been expended!") );
					}
                    else if (state != null && state.score <= 1)
                    {
						MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("relay_error_chardied", "Character has died in this relay!") );
					}
					else if (!selectedCharacter.IsUnlocked)
                    {
						MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("relay_error_charlocked", "Character is not yet unlocked!") );
					}
					else
					{
						MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("relay_error_couldnotselectcharacter", "Character is unavailable!") );
					}
				}
				else
				{
					MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("relay_error_nocharacterselected", "Please select a character.") );
				}
			}
			else
			{
				MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("relay_error_levelunavailable", "Selected level is unavailable!" ) );
			}
		}
		else if (selectedCharacter == null)
		{
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("relay_error_nocharacterselected", "Please select a character."));
		}
		else
		{
			MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("relay_error_nolevelselected", "Please select a level.") );
		}
	}

	/// <summary>
	/// Nothing is restored when there was no character on entry or the selection never changed. The
	/// server update is sent only if the restoring assignment is accepted.
	/// </summary>
	public void HandleCancelClick( )
	{
		//Check if different from initial and return to that state, otherwise proceed with window close
		if ( initialCharacter != null && CharacterManager.Instance.SelectedCharacter != initialCharacter)
		{
			CharacterManager.Instance.SelectedCharacter = initialCharacter;
			
			if ( CharacterManager.Instance.SelectedCharacter == initialCharacter )
			{
				ClientRequests.Instance.UpdateCharacter( CharacterManager.Instance.SelectedCharacter );
			}		
		}
	 
		OnClose();
	}

	//assumes selected character
	protected void DoLoadLevel()
	{
        int playerScore;
        bool played;
		// Availability is checked against the account's current arduousness, not against a value
		// held by this popup.
		int code = LevelMeta.CheckLevelAvailability(level, out playerScore, out played, AccountManager.Instance.Arduousness);
		if (code == (int)LevelMeta.AvailabilityCode.OK)
        {
			// The popup closes before the level load starts.
			OnClose();
			
			//Need to grab the zone details from relay
			zone = LevelLoader.GetZoneDetailsFromLevel(level);
			LevelLoader.LoadLevel(zone, level, CharacterManager.Instance.SelectedCharacter);
		}
		else
		{
			LevelMeta.ShowNotAvailableReason(code, level);
		}
	}
}
