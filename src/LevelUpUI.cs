using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one level-up window per level gained; Next re-shows it for each further level, then opens
/// the loot summary or returns to the menu.
/// </summary>
public class LevelUpUI : MonoBehaviour
{
   public BaseWidgetUI[] widgets;
   public LootSummary lootSummary;

   protected int xpGained;
   protected int remainingXP;
   protected int newLevel;      // this is the new level number, the 1-based index of the level array.
   
   // Keep track of any active RawImage Render Textures we might have active
   private RawImage[] renderTextures;

   // True while WaitAndOpenLootSummary is running
   private bool openingLootSummary;


   public void Init()
   {
   }


   public void UpdateDisplay()
   {
   }


   void Start()
   {
   }


   void Awake()
   {
      gameObject.SetActive( false );      // wait to be shown.
   }

   
   void CheckTutorial()
   {
      TutorialManager.ShowTutorialIfNeeded( TutorialId.XpAndLevels, this, verbose_p: false );
   }


   /// <summary>
   /// xpGained must be set before activation, because OnEnable runs inside SetActive(true) and
   /// reads it straight away.
   /// </summary>
   public void Show(int plusXP)
   {
      xpGained = plusXP;

      // turn us on for a single frame so widgets can initialize for the first time
      gameObject.SetActive( true );
   }


	protected void OnDisable()
	{
		// Hide any active rendertexture widgets
		SimplePlayerPreviewWidget.WidgetDisableOldStyle(renderTextures);
		renderTextures = null;
	}


	protected void OnEnable()
	{
		openingLootSummary = false;

		// Check for rendertexture widgets
		renderTextures = SimplePlayerPreviewWidget.WidgetEnableOldStyle(gameObject);
		
		// We're going to fake it a little here. what we really want to show is the old level
		// here. this gets called as soon as we show the window but before Character.Advance
		// gets called, so by reducing the MinXP by the amount of XP the character just gained,
		// we'll get
		//    derivedLevel = oldLevel = (newLevel - 1)
		int checkLevelXP = Mathf.Max( CharacterManager.Instance.SelectedCharacter.XP - xpGained, 0 );
		// Each window steps exactly one level: newLevel is always oldLevel + 1, however much XP
		// was gained.
		int oldLevel = CharacterJaltaria.GetLevelByXP( checkLevelXP );
		newLevel = oldLevel + 1;
		int newLevelXP = CharacterManager.Instance.SelectedCharacter.GetMinXPForLevel( newLevel );
		
		// XP past the new level's minimum. Re-showing with this amount makes the next OnEnable
		// start from newLevel, e.g. if levels 2 and 3 start at 500 and 1000 XP, gaining 1200 from
		// 0 leaves 700 here, then 200 on the next window.
		remainingXP = CharacterManager.Instance.SelectedCharacter.XP - newLevelXP;

		// Initialize any of our listening widgets. Make a list of additional name/value pairs we pass in too...
		Dictionary<string, string> widgetPassValueList = new Dictionary<string, string> {
			{ "headerText", LocalizationManager.Instance.GetLocalizedString("hdr_levelup", "Level Up!")},
			{ "oldLevel", (oldLevel-1).ToString() },		// show 0-based levels in UI
			{ "newLevel", (newLevel-1).ToString() },		// show 0-based levels in UI
		};

		// Every widget is initialised before any of them is told to update its display.
		foreach(BaseWidgetUI widget in widgets)
		{
			// init
			widget.Init( CharacterManager.Instance.SelectedCharacter, LevelLoader.Level, dictionaryPassValue_n: widgetPassValueList );
		}

		// Give just one frame for widgets to initialize their starting values
		foreach(BaseWidgetUI widget in widgets )
		{
			widget.UpdateDisplay();
		}

		// Check for any tutorial events connected with advancing our character level
		CheckTutorial();
	}


   public void OnGUI()
   {
      // Escape acts as the Next button; testing keyUp fires once per key release.
      if( Event.current.type==EventType.keyUp && Event.current.keyCode == KeyCode.Escape )      // KeyEvent.VK_ESCAPE
      {
         HandleNextClick();
      }
   }


   public void HandleNextClick()
   {
      // if player has finished multiple levels, we should see multiple (animated) level-up windows. in this case,
      // we'll show an additional level-up window until we've shown all available levels, and then continue to the level complete dialog.
      int newLevelXP = CharacterManager.Instance.SelectedCharacter.GetMinXPForLevel( newLevel );
      int newLevelXPNextLevel = CharacterManager.Instance.SelectedCharacter.GetMinXPForLevel( newLevel+1 );
      int xpNeededForNextLevel = newLevelXPNextLevel - newLevelXP;

		// Strictly greater: remaining XP exactly equal to the gap to the following level shows no
		// further window.
		if( remainingXP > xpNeededForNextLevel )		// more levels were earned...
		{
			// Deactivate first. SetActive(true) on an object that is already active raises no
			// OnEnable, so the next level would not be computed.
			gameObject.SetActive( false );

			// displaying ALL levels we earned for this game - one at a time
			Show( remainingXP );
		}
		else if( LootManager.Instance.SavedLootAsStatItems.Count > 0 &&		// item collected during game and . . .
			   GameManager.Instance.CurrentGameState != GameManager.GameState.GAME_OVER && // . . . game wasn't ended because of mail error and . . .
			   HaveLootItemsToDisplay() )												   // . . . actual loot items exist to display)
		{
            // we have some items to show, go to the loot summary window elaborating on these
            if( !openingLootSummary )
            {
               openingLootSummary = true;
               StartCoroutine(WaitAndOpenLootSummary());
            }
      }
		else                                // no other windows to display, go to game score screen
		{
			gameObject.SetActive( false );
			LevelLoader.LoadMenu( false );
		}
   }


   /// <summary>
   /// Holds the loot summary until the mission status update finishes, polling once per frame; the
   /// waiting box is hidden even when it was never shown.
   /// </summary>
   private IEnumerator WaitAndOpenLootSummary()
   {
		if( GameManager.Instance != null && GameManager.Instance.MissionStatusUpdateInProgress )
		{
			// For UI responsiveness - show a waiting popup if user is stuck on the ResultsScreen for more than 3 seconds
			ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_waiting_for_server", "Waiting for server"), 3f);
		}

      while(GameManager.Instance != null && GameManager.Instance.MissionStatusUpdateInProgress )
      {
         yield return new WaitForEndOfFrame();
      }

		ModeManager.Instance.HideWaitingBox();

      UIStateManager.Instance.PushWindow("Game", "LootSummary");

		openingLootSummary = false;
		gameObject.SetActive( false );
   }


   /// <summary>
   /// Check to see if we've actually collected items that we present with LootSummary
   /// </summary>
   /// <returns><c>true</c> if there are showable items; otherwise, <c>false</c>.</returns>
   private bool HaveLootItemsToDisplay()
   {
		// Stops at the first displayable item; an empty loot list gives false.
		bool haveShowableItems = false;
		foreach(StatItemJaltaria item in LootManager.Instance.SavedLootAsStatItems)
		{
			if( LootList.ShouldDisplayItem(item) )
			{
				haveShowableItems = true;
				break;
			}
		}
		return haveShowableItems;
   }
   

   void OnDestroy()
   {
      Animator[] animators = GetComponentsInChildren<Animator>(true /*include_inactive_p*/);
      foreach( Animator anim in animators )
      {
         anim.Stop();
      }
   }
}
