using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MapNodeOverlay : MonoBehaviour
{
	const int FACEBOOK_ICON_TEXTURE_SIZE = 64;
	
	public Text levelNumberLabel;
	public GameObject missionDisplayRoot;
	public Image[] starImages;
	public Sprite starUnlockedSprite;
	public Sprite starLockedSprite;
	
	protected MenuMapFriendProgress displayedFriend;
	
	public GameObject friendIconRoot;
	public Image friendIconImage;
	public Sprite defaultFriendIcon;
	
	public GameObject friendNameRoot;
	public Text friendNameLabel;
	public Image noDamageIcon;
	
	protected LevelMeta levelMeta;
	/// <summary>
	/// Setting this needs a non-null value with a Level; it refreshes the label and mission display
	/// at once.
	/// </summary>
	public LevelMeta LevelMeta
	{
		get{ return levelMeta; }
		set
		{
			levelMeta = value;
			levelNumberLabel.text = levelMeta.Level.levelNum.ToString();
			missionDisplayRoot.SetActive(levelMeta.Level.isScored);
		}
	}
	
	void Start()
	{
		friendIconRoot.SetActive(false);
		friendNameRoot.SetActive(false);
		
		MenuMapUI.Instance.AddFriendDataLoadedCallback(OnMenuMapFriendDataLoaded);
		SwipeManager.Instance.OnUntouch += OnUntouch;
	}
	
	void Update()
	{
		if(MenuMapUI.Instance != null && levelMeta != null)
		{
			// On a 1080-wide screen the band is -300 to 1380. The overlay follows while either its
			// new or current x is inside; once both are outside it stays parked.
			float screenXMax = Screen.width + 300f;
			//Get the actual position of the game object this overlay is attached to
			Vector3 newPosition = MenuMapUI.Instance.GetScreenPositionFromWorldPosition(levelMeta.transform.position);
			
			//If this position is offscreen from either direction, don't update the position
			if(newPosition.x > -300f && newPosition.x < screenXMax
				|| (transform.position.x > -300f && transform.position.x < screenXMax))
			{
				transform.position = newPosition;
			}
		}
	}

	void OnDestroy()
	{
		// The singletons may already be gone when this overlay is destroyed.
		if(MenuMapUI.Instance != null)
			MenuMapUI.Instance.RemoveFriendDataLoadedCallback(OnMenuMapFriendDataLoaded);
		
		if (SwipeManager.Instance != null)
			SwipeManager.Instance.OnUntouch -= OnUntouch;

	}
	
	public void UpdateStarDisplay()
	{
		int starCount = ModeManager.GetStarCountForLevel(levelMeta.Level);
		
		Level.ScoredLevelStatus status = AccountManager.Instance.GetScoredLevelStatusForLevel(levelMeta.Level.key);
		
		// Needs at least three star images; a count of 2 unlocks the first two.
		starImages[0].sprite = starCount < 1 ? starLockedSprite : starUnlockedSprite;
		starImages[1].sprite = starCount < 2 ? starLockedSprite : starUnlockedSprite;
		starImages[2].sprite = starCount < 3 ? starLockedSprite : starUnlockedSprite;
		
		if(status != null && status.noDamageBonus)
		{
			noDamageIcon.gameObject.SetActive(true);
		}
		else
		{
			noDamageIcon.gameObject.SetActive(false);
		}
	}
	
	protected void OnMenuMapFriendDataLoaded(List<MenuMapFriendProgress> friendsData)
	{
		friendNameRoot.SetActive(false);
		
		//Figure out which friend to display
		displayedFriend = null;
		
		//Force us to display a facebook friend if we have one
		//Must have a facebook ID
		foreach(MenuMapFriendProgress progress in friendsData)
		{
			// Progress is indexed by the current difficulty, and the level key carries the
			// matching difficulty suffix.
			LevelDetails friendCurrentDetails = progress.currentMissions[(int)AccountManager.Instance.Difficulty];
			
			//Ensure that this level is the level this friend's progress had ended on
			string diffKey = AccountManager.DiffKeys[(int)AccountManager.Instance.Difficulty];
			string expectedKey = levelMeta.levelKey + diffKey;
			
			if(friendCurrentDetails != null
				&& friendCurrentDetails.key == expectedKey)
			{	
				// A friend with a non-null Facebook ID wins and ends the search; otherwise the
				// first match is kept. A non-null empty ID still wins, then gets the default icon.
				if(progress.facebookId != null)
				{
					displayedFriend = progress;
					break;
				}
				else if (displayedFriend == null)
				{
					displayedFriend = progress;
				}
			}
		}
		
		if(displayedFriend != null)
		{
			if(!string.IsNullOrEmpty(displayedFriend.facebookId))
			{	
				SocialFacebook.Instance.GetPictureById(displayedFriend.facebookId, 
									OnFacebookPictureLoaded,
									FACEBOOK_ICON_TEXTURE_SIZE,
									FACEBOOK_ICON_TEXTURE_SIZE);
			}
			else
			{
				DisplayFriend(defaultFriendIcon);
			}
		}
		else
		{
			friendIconRoot.SetActive(false);
		}
	}
	
	protected void OnFacebookPictureLoaded(Sprite sprite)
	{
		if(sprite != null)
		{
			DisplayFriend(sprite);
		}
	}
	
	protected void DisplayFriend(Sprite friendIcon)
	{
		//If we get a picture back but everything is turned off, something needs to be blown up!
		if(friendNameRoot != null && friendIconRoot != null && friendIconImage != null)
		{
			friendNameRoot.SetActive(false);
			friendIconRoot.SetActive(true);	
			friendIconImage.sprite = friendIcon;
		}
	}
	
	//Called by the oout OnTouch handler on this object
	public void DisplayFriendName ()
	{
		if(displayedFriend != null)
		{	
			friendNameRoot.SetActive(true);
			friendNameLabel.text = displayedFriend.name;
		}
	}

	private void OnUntouch(Vector2 touchPos, int fingerId)
	{
		// Any touch release hides the name, wherever it happens.
		if (friendNameRoot != null)
			friendNameRoot.SetActive (false);
	}
}
