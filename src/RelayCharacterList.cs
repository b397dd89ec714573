/*
 * Lists the characters for a relay, placing unlocked characters ahead of locked ones and flagging
 * the currently selected one. Selecting an entry raises OnSelected only when RelayManager reports
 * the character as available for the current relay. Otherwise a message explains why, based on the
 * relay state that RelayManager returned.
 */
using System.Collections.Generic;
using UnityEngine;

public class RelayCharacterList : ListBase
{
	private CharacterJaltaria selectedCharacter;
    private List<CharacterJaltaria> sortedChars = new List<CharacterJaltaria>();

    public override int ListEntryCount
    {
        get
        {
            return sortedChars.Count;
        }
    }

    /// <summary>
    /// Both flags hold IsUnlocked: an unlocked a before a locked b gives -1, the reverse gives 1,
    /// and any equal pair gives 0.
    /// </summary>
    public int CompareCharacters(CharacterJaltaria a, CharacterJaltaria b)
    {
        int ret = 0;
		bool isLockedA = a.IsUnlocked;
        bool isLockedB = b.IsUnlocked;

        if (isLockedA && !isLockedB)                { ret = -1; }
        else if (!isLockedA && isLockedB == true)      { ret = 1; }
        else                                        { ret = 0;  }

        return ret;
    }

    public void UpdateList(Dictionary<int , CharacterJaltaria> characters, CharacterJaltaria selectedCharacter)
	{
		this.selectedCharacter = selectedCharacter;
        sortedChars = new List<CharacterJaltaria>();
        foreach(CharacterJaltaria character in characters.Values)
        {
            sortedChars.Add(character);
        }

        // List.Sort is not stable, so characters within the unlocked or locked group may not keep
        // dictionary order.
        sortedChars.Sort(CompareCharacters);
		
		UpdateList();
	}
	
	protected override void InitListEntry (ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);
		
		RelayCharacterListItem characterListItem = (RelayCharacterListItem)listEntry;
        characterListItem.Character = sortedChars[index];
        // Selection is decided by reference equality with the character passed to UpdateList.
        characterListItem.IsSelected = (sortedChars[index] == selectedCharacter);
	}

    protected override void OnListItemSelected(ListItemBase listItem)
    {
        RelayCharacterListItem relayCharacterListItem = listItem as RelayCharacterListItem;
        if (relayCharacterListItem != null)
        {
            // Stays null unless the availability call is reached and fills it in; the messages
            // below depend on that.
            RelayManager.RelayLevelState characterState = null;
            if( (relayCharacterListItem.Character != null) &&
                (relayCharacterListItem.Character.Meta != null) &&
                (RelayManager.GetCharacterAvailableForCurrentRelay(relayCharacterListItem.Character.Meta.id, out characterState)) )
            {
                if( OnSelected != null )
                {
                    OnSelected.Invoke( listItem );
                }
            }
            else
            {
                // Show appropriate disabled msg depending on reason
                if( (characterState != null) &&
                    (characterState.score > 1) )
                {
                    MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("relay_error_charexpended", "Character has been expended!"));
                }
                else if ((characterState != null) &&
                    (characterState.score <= 1))
                {
                    MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("relay_error_chardied", "Character has died in this relay!"));
                }
                else if ((relayCharacterListItem.Character != null) &&
                         (!relayCharacterListItem.Character.IsUnlocked) )
                {
                    MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("relay_error_charlocked", "Character is not yet unlocked!"));
                }
                else
                {
                    MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("relay_error_couldnotselectcharacter", "Character is unavailable!"));
                }
            }
        }
        else
        {
            // Entries of any other type are refused with the generic message.
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("relay_error_couldnotselectcharacter", "Character is unavailable!"));
        }
    }
}
