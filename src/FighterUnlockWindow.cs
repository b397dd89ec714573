/*
 * Announces a newly unlocked fighter or a tier upgrade. UpdateDisplay drops any prior temporary
 * character, FetchData rebuilds it from the serialized character in the scene state and publishes
 * it to the sub widgets, then the card sprite, title and stats panel are set from its unlocked
 * tier. Closing the window raises a static event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class FighterUnlockWindow : BaseWindow
{
    public Image characterCardImage;
    public UnityEngine.Sprite[] characterCardSprites;
    
    public RectTransform statsPanel;
    
    public Text windowTitle;
    
    protected CharacterJaltaria charToShow;
    protected GameObject chrGO;

    public delegate void FighterUnlockWindowEvent();
    /// <summary>
    /// Raised from OnClose before the base close runs.
    /// </summary>
    public static event FighterUnlockWindowEvent OnWindowClose;

    protected override void OnDestroy() {    
        // The temporary character object made in FetchData is owned by this window and is released
        // here.
        if( chrGO != null ) {
            GameObject.Destroy( chrGO );
        }
        
        base.OnDestroy();
    }
    
    public override void Init( BaseWindowFactory f, WindowStackEntry w, bool editorMode = false ) {
        
        base.Init(f,w,editorMode);

        
    }

    protected void FetchData( String sceneKey ) {
        //Get the previous scene so that we can fetch its state
        Dictionary<String, String> oldSceneUIState = UIStateManager.Instance.GetCurrentUIState( sceneKey );
        
        string value = string.Empty;
        oldSceneUIState.TryGetValue("FighterUnlockTierChar", out value);

        // A fresh GameObject holds the character built from the JSON; UpdateDisplay and OnDestroy
        // destroy it.
        chrGO = new GameObject();
        charToShow = CharacterJaltaria.FromJSON( chrGO, new JSONObject( value ) );               
        
        //Publish to various sub ui widgets
        PushVar("CharacterDescriptionChar", value);
        PushVar("DynamicPreviewChar", value );
        PushVar("CharacterStatsChar", value);
        
        // For an upgrade the stats widget gets the old and new tier, for example tier 2 gives old
        // 1 and new 2; tier 0 publishes no tiers.
        if( charToShow.UnlockedTier > 0 ) {
            PushVar("CharacterStatsOldTier", (charToShow.UnlockedTier-1).ToString() );
            PushVar("CharacterStatsNewTier", (charToShow.UnlockedTier).ToString() );    
        }
        
    }    
    
    public override void UpdateDisplay( String sceneKey ) {
        
        //destroy prior data if there was any
        if( chrGO != null ) {
            GameObject.Destroy( chrGO );
        }
        
        FetchData( sceneKey );
        
        UpdateCard( charToShow );
        
        // Tier 0 means a first unlock, so no tier comparison is shown and the stats panel is
        // hidden.
        if( charToShow.UnlockedTier == 0 ) {
            windowTitle.text = LocalizationManager.Instance.GetLocalizedString("msg_fighter_unlock", "New Fighter Unlocked!");
            statsPanel.gameObject.SetActive(false);
        }
        else {
            windowTitle.text = LocalizationManager.Instance.GetLocalizedString("msg_fighter_tier_upgrade", "Fighter Upgraded!");
            statsPanel.gameObject.SetActive(true);
        }
         
        
        base.UpdateDisplay( sceneKey );
    }
    
    public void UpdateCard( CharacterJaltaria theChar ) {  
        int charMetaId = theChar.Meta.id;
        
        // The meta id indexes the sprite array; an id outside it leaves the current sprite in
        // place.
        if( characterCardImage != null && characterCardSprites != null && charMetaId >= 0 && charMetaId < characterCardSprites.Length ) {
            characterCardImage.sprite = characterCardSprites [charMetaId];
        }
    }
    
    public override void OnClose(){
        if( OnWindowClose != null )
            OnWindowClose();
        
        base.OnClose();    
    }
    

}
