/*
 * Extends a character preview entry with relay markers: a selection highlight and one of three
 * marker groups for success, failure or locked. SetCharacter clears all three groups and then
 * activates at most one, using the same score rule as the list. An unavailable character with a
 * score above 1 shows success, one with a score of 1 or less shows failure, and otherwise a locked
 * character shows the lock group.
 */
using UnityEngine;

public class RelayCharacterListItem : CharacterListItem_missionpreview
{
    public GameObject selected;
    public GameObject[] playedSuccess;
    public GameObject[] playedFailure;
    public GameObject[] locked;

    protected override void SetCharacter(CharacterJaltaria inChar)
    {
        base.SetCharacter(inChar);
        if(character != null)
        {
            selected.SetActive(IsSelected); 

            RelayManager.RelayLevelState relayCharacterState = null;
            bool bIsAvailable = RelayManager.GetCharacterAvailableForCurrentRelay(character.Meta.id, out relayCharacterState);
            // Clearing first stops markers left from an earlier character from showing on this
            // entry.
            SetGroupActiveFlag(playedSuccess, false);
            SetGroupActiveFlag(playedFailure, false);
            SetGroupActiveFlag(locked, false);
            if(!bIsAvailable && (relayCharacterState != null) && (relayCharacterState.score > 1))
            {
                SetGroupActiveFlag(playedSuccess, true);
            }
            else if (!bIsAvailable && (relayCharacterState != null) && (relayCharacterState.score <= 1))
            {
                SetGroupActiveFlag(playedFailure, true);
            }
            else if (!inChar.IsUnlocked)
            {
                SetGroupActiveFlag(locked, true);
            }
        }
    }

    private void SetGroupActiveFlag(GameObject[] group, bool active)
    {
        foreach (GameObject characterObject in group)
        {
            characterObject.SetActive(active);
        }
    }
}
