/*
 * Popup where the player picks a character. Each list selection is applied right away to
 * CharacterManager, the menu player preview and the server, but only if the manager accepts it.
 * The character selected when the popup opened is kept, so Cancel can restore it. While the window
 * is visible, the menu player's async-init flag is held on. The Go button is enabled only when the
 * manager's current selection matches the window's own record of the selection.
 */
using UnityEngine;

/// <summary>
/// Generic character selection popup window. Lets the player browse the list of available characters and select one.
/// </summary>
public class GenericCharacterSelectPopupWindow : BaseWindow
{
    public CharacterList characterList;
    public UnityEngine.UI.Button goButton;

    protected string selectedLevelKey;
    protected CharacterJaltaria selectedCharacter;
	protected LevelDetails level;
	protected LevelLoader.ZoneDetails zone;
    protected CharacterJaltaria initialCharacter;

    public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
    {
        // This snapshot is what HandleCancelClick restores.
        initialCharacter = CharacterManager.Instance.SelectedCharacter;
        selectedCharacter = initialCharacter;
        // Stays disabled until UpdateDisplay evaluates it.
        goButton.interactable = false;
        
        if (!StaticDataManager.IsDataLoaded("relayDb"))
        {
            RelayManager.LoadRelayData();
        }
				
        // Removing the handler before adding it keeps a repeated Init from subscribing it twice.
        characterList.OnSelected -= HandleCharacterSelected;
        characterList.OnSelected += HandleCharacterSelected;

        characterList.Init();

        base.Init(f, w, editorMode);
    }

    protected override void OnDestroy()
    {
        characterList.OnSelected -= HandleCharacterSelected;
        base.OnDestroy();
    }

    public override void OnWindowShown()
    {
        base.OnWindowShown();

        // Set while the window is shown and cleared in OnWindowHidden.
        if (MenuManager.Instance && MenuManager.Instance.Player)
            MenuManager.Instance.Player.AlwaysAllowAsyncInit = true;
    }

    public override void OnWindowHidden()
    {
        base.OnWindowHidden();

        if (MenuManager.Instance && MenuManager.Instance.Player)
            MenuManager.Instance.Player.AlwaysAllowAsyncInit = false;
    }
	
    public override void UpdateDisplay(string sceneKey)
    {
        // Refresh the character list display.
        characterList.UpdateList(CharacterManager.Instance.characters, selectedCharacter);
        // If the manager's selection and selectedCharacter differ, Go stays disabled.
        goButton.interactable = (CharacterManager.Instance.SelectedCharacter == selectedCharacter);        

        base.UpdateDisplay(sceneKey);
    }

    /// <summary>
    /// Handler that deals with when the user selects a character list item.
    /// </summary>
    /// <param name="selectedItem"></param>
    public void HandleCharacterSelected(ListItemBase selectedItem)
    {
        CharacterListItem result = selectedItem as CharacterListItem;
        if (result != null)
        {
            if (CharacterManager.Instance.SelectedCharacter != result.Character)
            {
                // The selection is read back right after assignment; if it does not match, the
                // manager refused the change, and the branches below show why.
                CharacterManager.Instance.SelectedCharacter = result.Character;
                if (CharacterManager.Instance.SelectedCharacter == result.Character)
                {
                    if (MenuManager.Instance != null && MenuManager.Instance.Player != null)
                    {
                        // Updates the menu player preview to the newly accepted character.
                        MenuManager.Instance.Player.CheckUpdateCharacter(CharacterManager.Instance.SelectedCharacter);
                    }
                    selectedCharacter = result.Character;
                    // The server is told only after the manager has accepted the change.
                    ClientRequests.Instance.UpdateCharacter(CharacterManager.Instance.SelectedCharacter);
                }
                else if (result.Character != null && !result.Character.IsUnlocked)
                {
                    MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("relay_error_charlocked", "Character is not yet unlocked!"));
                }
                else
                {
                    MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("relay_error_couldnotselectcharacter", "Character is unavailable!"));
                }
            }

            // Runs even when nothing changed or the change was refused, so the list and Go button
            // show the current state.
            ForceRefresh();
        }
    }

    /// <summary>
    /// Handler that deals with the user selecting the button to start the mission.
    /// </summary>
    public void HandleGoClick()
    {
        if (selectedCharacter != null)
        {
        	// Go only closes the window; the choice was already applied and sent when it was
        	// selected.
        	OnClose();
        }
        else if (selectedCharacter == null)
        {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("relay_error_nocharacterselected", "Please select a character."));
        }
        else
        {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("relay_error_couldnotselectcharacter", "Character is unavailable!"));
        }
    }

    /// <summary>
    /// Handler that deals with the user selecting the cancel button.
    /// </summary>
    public void HandleCancelClick()
    {
        // Restores only when the selection differs from the one the popup opened with.
        if (initialCharacter != null && CharacterManager.Instance.SelectedCharacter != initialCharacter)
        {
            CharacterManager.Instance.SelectedCharacter = initialCharacter;
            if (MenuManager.Instance != null && MenuManager.Instance.Player != null)
            {
                MenuManager.Instance.Player.CheckUpdateCharacter(CharacterManager.Instance.SelectedCharacter);
            }
            if (CharacterManager.Instance.SelectedCharacter == initialCharacter)
            {
                // The server is updated only if the manager accepted the restore.
                ClientRequests.Instance.UpdateCharacter(CharacterManager.Instance.SelectedCharacter);
            }
        }
        OnClose();
    }
};
