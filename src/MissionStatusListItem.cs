/*
 * Fills one relay leg row: selection and current markers, a leg number starting at 1, the level
 * title, a status indicator, the score, the relay character's icon and a lock. An unknown level
 * key is logged and leaves placeholder text.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionStatusListItem : ListItemBase
{
	public GameObject currentIndicator;
	public GameObject selectionIndicator;
	public Text legText;
	public Text levelTitleText;
	public Text scoreText;
	public CompactLevelStatusIndicator statusInd;
	public Image lockIcon;
	
	public RectTransform characterIconFrame;
	public GameObject emptyCharacterIcon;
	
	public GameObject characterIconPrefab;
	
	protected CharacterIcon characterIcon;
	
	public string LevelKey { get; protected set; }
	
	public void Init(string levelKey, bool selected = false, bool current = false, int leg = 0, bool locked = false)
	{
		this.selectionIndicator.gameObject.SetActive(selected);
		currentIndicator.gameObject.SetActive(current);
		legText.text = (leg + 1).ToString();
		LevelKey = levelKey;

		emptyCharacterIcon.gameObject.SetActive(true);
		var level = LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
		levelTitleText.text = "--";
		scoreText.text = "--";
		if (level != null)
		{
			levelTitleText.text = level.displayName;
			Level.ScoredLevelStatus status = null; 
			// The scored status is used only once the relay marks the level complete; otherwise
			// the indicator gets null.
			if (RelayManager.IsLevelKeyComplete(levelKey))
			{
				status = AccountManager.Instance.GetScoredLevelStatusForLevel(levelKey);
			}

			statusInd.Init(level, status);
			// A missing status and any score of 1 or less both show as "--".
			scoreText.text = status == null || status.score <= 1 ? "--" : status.score.ToString();

			var relayCharacterId = RelayManager.GetCharacterForLevel(levelKey);
			// An icon is created only for a relay character id of 0 or more that exists in the
			// character manager; the empty placeholder is hidden once it is.
			if (relayCharacterId >= 0 && characterIconPrefab != null && characterIconFrame != null)
			{
				CharacterJaltaria characterJaltaria = null;

				CharacterManager.Instance.characters.TryGetValue(relayCharacterId, out characterJaltaria);

				if (characterJaltaria != null)
				{
					var newcharIconGO = GameObject.Instantiate(characterIconPrefab) as GameObject;
					characterIcon = newcharIconGO.GetComponent<CharacterIcon>();
					characterIcon.Init(characterJaltaria, characterIconFrame);
					emptyCharacterIcon.gameObject.SetActive(false);
				}
			}

		}
		else
		{
			Debug.LogError("MissionStatusListItem :: Init - level not found:" + levelKey);
		}

		// A locked row shows the lock icon in place of the status indicator.
		lockIcon.gameObject.SetActive(locked);
		statusInd.gameObject.SetActive(!locked);
	}


}
