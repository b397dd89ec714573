using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterStatDetailsUI : MonoBehaviour
{
	public Text characterNameText;
	public Text characterLevelText;
	public Text characterTierText;
	
	public DetailedStatsList statsList;

	/// <summary>
	/// List of stats to be displayed and their visibility criteria
	/// </summary>
	[System.Serializable]
	public class StatVisibility : System.IComparable
	{
		public string statName;
		public bool visible;
		public bool showAtZero;
		
		public StatVisibility(string _statName, bool _visible)
		{
			statName = _statName;
			visible = _visible;
			showAtZero = false; // this would be a good option for weapon stats but not for character stats
		}
		
		public int CompareTo(object obj)
		{
			// Sorts by statName. Comparing with anything other than a StatVisibility throws.
			return statName.CompareTo((obj as StatVisibility).statName);
		}
	}

	[HideInInspector]
	public List<StatVisibility> statVisibilityList = new List<StatVisibility>();

	private bool statsListInitialized;

	// This is called right away when the app (or the containing scene) starts
	void Start()
	{
		// Lists are laid out once, here or in the first InitAndShow, before they are filled.
		if (statsList != null && !statsListInitialized)
		{
			statsList.Init ();
			statsListInitialized = true;
		}
	}

	// This is called when we want the details to show
	public void InitAndShow(CharacterJaltaria character)
	{
		// Create a jaltaria stat for this character
		var loadedStats = character.gameObject.AddComponent<StatCharacterJaltaria>();
		// Init takes Level - 1, so level 1 passes 0.
		loadedStats.Init(character.Level - 1);
		character.Meta.CopyStatsTo(loadedStats, character.UnlockedTier);

		// Populate the title area
		characterNameText.text = character.Meta.characterName;
		characterLevelText.text = "Level " + character.Level;
		// UnlockedTier is shown plus one, so tier 0 displays "Tier 1".
		characterTierText.text = "Tier " + (character.UnlockedTier + 1);

		// Layout and populate the stats
		var statsCategoryList = new List<StatBase.StatInfo[]>();
		StatCharacterJaltaria.GetStatListByClassAsList(statsCategoryList);
		if (statsList != null)
		{
			if (!statsListInitialized)
			{
				statsList.Init ();
				statsListInitialized = true;
			}
			statsList.UpdateList (statsCategoryList, loadedStats, statVisibilityList);
		}

		// Destroy the temporary stat jaltaria for this character
		DestroyImmediate(loadedStats);
		
		// Show ourselves
		gameObject.SetActive(true);
	}

	// Closes itself when the close button is clicked
	public void CloseClick()
	{
		gameObject.SetActive(false);
	}
}
