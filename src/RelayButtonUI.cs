/*
 * Keeps the relay menu button in step with the current relay every frame. On Start it loads relay
 * data if that data is not already loaded, and a click opens the relay mission panel. LateUpdate
 * looks up the relay's first level at maximum difficulty, shows lock text taken from its
 * prerequisite level, and sets the lock group, call-to-action image, glow, colour and material.
 * With no relay or no level keys, the button shows the lock colour and everything else is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class RelayButtonUI : MonoBehaviour
{
	public GameObject unlockGroup;
	public GameObject lockGroup;
	public Text lockText;
	public Color lockColor;
	public Color unlockColor;
	public Button relayButton;
	public Image relayButtonImage;
	public Image CTAImage;
	public Material lockedMaterial;
	public GameObject CTAGlow;
	
	public void Start()
	{
		if(!StaticDataManager.IsDataLoaded("relayDb"))
		{
			RelayManager.LoadRelayData();
		}
	}

	public void OnClick()
	{
		UIStateManager.Instance.PushWindow("Menu", "RelayMissionPanel");
	}
	
	void LateUpdate()
	{
		RelayManager.RelayInstance currentRelay = RelayManager.GetCurrentRelayMode();
		if(currentRelay != null && currentRelay.levelKeys.Length > 0)
		{
			LevelDetails levelDetails = LevelLoader.GetLevelDetailsByKey(currentRelay.levelKeys[0], AccountManager.LevelDifficulty.MAX_DIFF);
			if(levelDetails != null)
			{
				// Hidden at the start of each frame, so it is shown again only when the checks
				// below call for it.
				lockGroup.SetActive(false);
				
				int playerScore;
				bool played;
				int availability = LevelMeta.CheckLevelAvailability(levelDetails, out playerScore, out played, AccountManager.Instance.Arduousness);
				if(availability == (int)LevelMeta.AvailabilityCode.PrereqNotMet)
				{
					lockText.text = "--";
					LevelDetails prereqLevelDetails = LevelLoader.GetLevelDetailsByKey(levelDetails.prereqKey, AccountManager.LevelDifficulty.MAX_DIFF);
					if(prereqLevelDetails != null)
					{
						// When the name contains a colon, only the part before the first colon is
						// shown; for example, "Act 2: Ruins" shows "Act 2".
						string[] s = prereqLevelDetails.displayName.Split(':');
						if(s.Length >= 2)
						{
							lockText.text = s[0];
						}
						else
						{
							lockText.text = prereqLevelDetails.displayName;
						}
					}
					
					// The lock group and locked material appear only while the prerequisite has
					// not been played.
					if(!AccountManager.Instance.HasUserPlayedLevel(levelDetails.prereqKey))
					{
						lockGroup.SetActive(true);
						relayButtonImage.material = lockedMaterial;
						CTAImage.gameObject.SetActive(false);
						CTAGlow.SetActive(false);
					}				
				}
				
				// The call-to-action appears only when the button is not locked and the relay is
				// at its first leg.
				if(!lockGroup.activeSelf && RelayManager.GetCurrentLevelLegIndex() == 0)
				{
					CTAGlow.SetActive(true);
					CTAImage.gameObject.SetActive(true);
					relayButtonImage.material = null;
				}

				// This step runs last, so availability decides the final colour and material and
				// overrides any material set above.
				if(availability == (int)LevelMeta.AvailabilityCode.Available)
				{
					relayButtonImage.color = unlockColor;
					relayButtonImage.material = null; 
				}
				else
				{
					relayButtonImage.color = lockColor;
					relayButtonImage.material = lockedMaterial;
				}

			}
		}
		else
		{
			relayButtonImage.color = lockColor;
			lockGroup.SetActive(false);
			relayButtonImage.material = null;
			CTAGlow.SetActive(false);
			CTAImage.gameObject.SetActive(false);
			lockText.text = "--";
		}
	}
}
