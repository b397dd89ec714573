using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// List of characters
/// </summary>
public class CharacterList : ListBase
{
    public override int ListEntryCount
    {
        get { return characterList.Count; }
    }

    private CharacterJaltaria selChar;
    private List<CharacterJaltaria> characterList = new List<CharacterJaltaria>();

    public CharacterListItem UpdateList(Dictionary<int, CharacterJaltaria> characters, CharacterJaltaria overrideSelectedChar = null)
    {
        // The list is rebuilt from the dictionary values and sorted by CharacterJaltaria's own
        // ordering, so dictionary keys play no part in display order.
        characterList = new List<CharacterJaltaria>(characters.Values);
        characterList.Sort();

        // The override wins; otherwise the CharacterManager selection is highlighted.
        this.selChar = overrideSelectedChar != null ? overrideSelectedChar : CharacterManager.Instance.SelectedCharacter;
        return UpdateList() as CharacterListItem;
    }

    protected override void InitListEntry(ListItemBase listEntry, int index)
    {
        base.InitListEntry(listEntry, index);

        CharacterListItem item = (CharacterListItem)listEntry;
        item.Character = characterList[index];
        item.IsSelected = characterList[index] == selChar;
    }
} // End CharcterList
