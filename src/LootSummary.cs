/*
 * Plays the end-of-level loot reveal. Enabling the object hides every part and starts an idle loop
 * that wiggles the chest at random intervals. Clicking the chest stops the idle sound, plays the
 * open animation, then shows the background, buttons and the full saved loot list. Escape or the
 * next button returns to the menu, and replay tries to reload the level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using UnityEngine;
using UnityEngine.UI;

public class LootSummary : MonoBehaviour
{
    public LootList scrollingLootList;
    public RectTransform lootListCenterTransform;
    public GameObject lootChest;
    public GameObject sunburst;
    public GameObject lootChestBase;
    public GameObject lootChestTop;
    public GameObject background;
    public GameObject scrollBar;
    public Button nextButton;
    public Button replayButton;
    
    protected Animator animController;
	
	protected bool lootListActive;

	public SoundCue lootChestIdleSound;
	public SoundCue lootChestWiggleSound;

	public float lootChestWiggleMinDelay = 1.0f;
	public float lootChestWiggleMaxDelay = 3.0f;

	protected SoundCue lootChestIdleSoundInstance;
    
    void Awake()
    {		
        scrollingLootList.Init();
        animController = GetComponent<Animator>();
        // Because Awake deactivates the object, the intro runs only when something enables the
        // summary later.
        gameObject.SetActive(false);
		lootListActive = false;
    }

	public static PrefabSpawnPool LootSummaryPool
	{
		get
		{
			return PrefabSpawnPool.GetSpawnPool("LootSummary");
		}
	}

	void Start()
    {	
		SoundManager.Instance.EnsureSoundCueExistsInPool(lootChestIdleSound, 1);
		SoundManager.Instance.EnsureSoundCueExistsInPool(lootChestWiggleSound, 1);
	}

	/// <summary>
	/// The idle sound is a separate pooled instance and has to be stopped explicitly, both here and
	/// when the chest is clicked.
	/// </summary>
	void OnDestroy()
	{
		if (lootChestIdleSoundInstance != null)
		{
			lootChestIdleSoundInstance.Stop();
		}
	}

    void OnEnable()
    {
        if (scrollingLootList != null)
        {
            scrollingLootList.gameObject.SetActive(false);
        }
        	
		lootChest.SetActive(false);
        sunburst.SetActive(false);
        background.SetActive(false);
        scrollBar.SetActive(false);
		replayButton.gameObject.SetActive(false);
		nextButton.gameObject.SetActive(false);

		StartCoroutine(IntroLootSummary());
    }

	void ShowAllLoot()
	{
		replayButton.gameObject.SetActive(GameManager.ShowReplayButton());
		nextButton.gameObject.SetActive(true);

		background.SetActive(true);
		lootListActive = true;

		if (scrollingLootList != null)
		{
			if (scrollBar != null)
			{
				scrollBar.SetActive(true);
			}

			// int.MaxValue sets bits 0 to 30, so no rarity is filtered out.
			BitVector32 rarityMask = new BitVector32(int.MaxValue);
			scrollingLootList.gameObject.SetActive(true);
			scrollingLootList.UpdateList(LootManager.Instance.SavedLootAsStatItems, rarityMask);
		}
	}

	IEnumerator IntroLootSummary()
	{
		sunburst.SetActive(true);
        lootChest.SetActive(true);

		lootChestIdleSoundInstance = SoundManager.Instance.PlayPooledCue(lootChestIdleSound, null, Vector3.zero);

		animController.Play("LootSummaryChestIdle");

		// A new wait is drawn after each wiggle; with the defaults it falls between 1 and 3
		// seconds.
		float timer = UnityEngine.Random.Range(lootChestWiggleMinDelay, lootChestWiggleMaxDelay);
		// The loop ends once the chest is hidden, which HandleLootChestClick does before the open
		// animation starts.
		while (lootChest.activeInHierarchy)
		{
			yield return null;
			timer -= Time.deltaTime;

			if (timer <= 0)
			{
				animController.Play("LootSummaryChestWiggle");
						
				SoundManager.Instance.PlayPooledCue(lootChestWiggleSound, null, Vector3.zero);
				timer = UnityEngine.Random.Range(lootChestWiggleMinDelay, lootChestWiggleMaxDelay);
			}
		}
	}

    public void HandleLootChestClick()
    {
		lootChest.SetActive(false);

		if (lootChestIdleSoundInstance != null)
		{
			lootChestIdleSoundInstance.Stop();
		}

		StartCoroutine(AnimateLootSummary());
    }

    IEnumerator AnimateLootSummary()
    {
        // The loot appears only after the open state has played through.
        yield return StartCoroutine(PlayAndWaitForAnimatorState("LootSummaryChestOpen"));

        sunburst.SetActive(false);

        ShowAllLoot();
    }
	
	public void HandleReplayClick()
	{
		// On failure the player stays on the summary with an error message, and an analytics entry
		// is logged.
		if (!LevelLoader.LoadLevel())
		{
			MenuUIManager.Instance.ShowMsgBox(LevelLoader.GetReplayErrorString());
			Analytics.LogAnalytic("Errors", "Type", "ReplayButtonFailed");
		}
	}

	public void OnGUI()
	{
		// Releasing Escape acts like the next button.
		if(Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.Escape)
		{
			HandleNextClick();
		}		
	}

	public void HandleNextClick()
	{
		LevelLoader.LoadMenu(false);
	}
    
    IEnumerator PlayAndWaitForAnimatorState(string stateName)
    {
        // The waiter is set up with the state name before Play is called, and its Wait coroutine
        // is then yielded until it finishes.
        UIAnimationStateWaitHelper waiter = new UIAnimationStateWaitHelper();
        waiter.Setup(animController, stateName);
        
        animController.Play(stateName);
        yield return StartCoroutine(waiter.Wait());
    }

} //end class
