using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EquipPanelUI : BaseWindow 
{
    public CharacterStatDetailsUI charDetailsPanel;
    public override void Init( BaseWindowFactory f, WindowStackEntry w, bool editorMode = false ) 
    {
        
        //Since this class holds a components for two diff UIs, just handling
        //closing whatever is visible here 
        if ( charDetailsPanel != null )
            charDetailsPanel.CloseClick();
        
        base.Init( f, w, editorMode );

        if ( !editorMode ) {
            // Defaults the selected slot on every open; FetchData may then replace it with a
            // one-shot value handed over from the previous scene.
            PushVar( "EquipSlotsSelectedSlot", 2.ToString() );
        }
        
        MenuUIManager.Instance.StoreMode = true;
        MenuUIManager.Instance.RefreshPreviews();
    }

    protected void FetchData( String sceneKey ) {
        
        //Get the previous scene so that we can fetch its state
        Dictionary<String, String> oldSceneUIState = UIStateManager.Instance.GetCurrentUIState( sceneKey );
        
        //See if the scene scope list captured a selected index for us to use
        string value = string.Empty;
        // The handed-over slot is consumed once. Later refreshes keep whichever value was pushed
        // last.
        if ( oldSceneUIState.TryGetValue("EquipSlotsSelectedSlotIN", out value) ) {            
            PushVar( "EquipSlotsSelectedSlot", value );    
            
            //A selected index should only be allowed once, so pop it off
            UIStateManager.Instance.PopCurrentSceneVar( "EquipSlotsSelectedSlotIN" );
        }
        
        //Leverage an external widget to publish the character
        CharacterJaltaria theChar = CharacterManager.Instance.SelectedCharacter; 
        JSONObject chrJson = theChar.ToJSON();
        
        // One serialized string feeds all four widgets, so they render the same snapshot of the
        // selected character.
        String chrJsonStr = chrJson.ToString();
        
        PushVar("CharacterStatsChar", chrJsonStr );
        PushVar("CharacterTitleChar", chrJsonStr);
        PushVar("EquipSlotsChar", chrJsonStr );
        PushVar("SimplePreviewChar", chrJsonStr );
    }

    public override void UpdateDisplay( String sceneKey ) {
        // All three databases must be loaded before drawing. Removing the handler before adding it
        // keeps repeated calls from subscribing twice.
        if( !StaticDataManager.IsDataLoaded( "CharacterDb" ) || !StaticDataManager.IsDataLoaded( "EquipableDb" ) || !StaticDataManager.IsDataLoaded( "XPExport" ) ) {
            StaticDataManager.OnDataLoaded -= OnDataLoaded;
            StaticDataManager.OnDataLoaded += OnDataLoaded;
            return;
        }
        
        FetchData( sceneKey );
        
        base.UpdateDisplay( sceneKey );
    }
    
    public override void OnClose() {
        
        //Sync up our character's equipped stuff with the API since that is currently a
        //decoupled approach to managing state
        ClientRequests.Instance.UpdateCharacter( CharacterManager.Instance.SelectedCharacter );
        
        base.OnClose();
    }

    void OnEnable() {
        Invoke("CheckTutorial", 0.2f); //Need to wait on a frame for currentWindow to init
    }
    
    void CheckTutorial() {
        int[] characterDefaultIDs = CharacterManager.GetCharacterMetaById(0).tier1DefaultEquippedIds;
        // The equip tutorial only appears when the account holds a weapon equipable, matched
        // against character 0's tier-1 default equipped ids.
        if(AccountManager.Instance.HasItemOfType(LootItem.ItemType.EQUIPABLE, LootItem.Rarity.UNKNOWN, EquipableType.WEAPON, characterDefaultIDs))
            TutorialManager.ShowTutorialIfNeeded(TutorialId.EquipScreen, MenuUIManager.Instance, false);
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected virtual void OnDataLoaded( ) {
        StaticDataManager.OnDataLoaded -= OnDataLoaded;
    }
    
    public void CharacterDetailsButtonClicked() {
        if ( charDetailsPanel != null ) {
            charDetailsPanel.InitAndShow(CharacterManager.Instance.SelectedCharacter);
        }
        
    }
    
}
