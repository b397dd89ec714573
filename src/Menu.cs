using UnityEngine;
using System;


public class Menu : MonoBehaviour
{
	public const string ClickSoundPrefabPath = "UI/ClickSound";
	
	protected bool menuActive;
	protected bool menuLoading;
	
	public bool closeMenuOnSwipe;
	
	public string childMenuPrefabName;
	protected Menu childMenu;
	protected bool viewingChild;
	
	public Canvas UICanvas { get; protected set; }
	public CameraVolume CameraVolume { get; protected set; }
	
	public GameObject[] enableOnEnter;
	
	public Vector3 offsetSize = Vector3.zero;

	protected static SoundCue clickSoundPrefab;

	public bool Active { get { return menuActive; } }
	public bool Loading { get { return menuLoading; } }
	public string ChildName { get { return childMenu != null ? childMenu.name : "null"; } }
	
	public static SoundCue ClickSoundPrefab
	{
		get
		{
			if(clickSoundPrefab == null)
			{
				// Cached after the first successful load; a failed load is tried again on the next
				// access.
				clickSoundPrefab = Resources.Load<SoundCue>(ClickSoundPrefabPath);
			}
			return clickSoundPrefab;
		}
	}
	
	protected virtual void Awake()
	{
		UICanvas = SceneUtils.GetComponentInChildren<Canvas>(this);
		CameraVolume = SceneUtils.GetComponentInChildren<CameraVolume>(this);
		
		//Force UI canvas to adjust for a larger screen (so it doesn't get cut off)
		if(UICanvas != null && CameraVolume != null)
		{
			RectTransform rect = (RectTransform)UICanvas.transform;

			// Width scales with the aspect ratio over 1.775. A 2:1 screen gives 2 / 1.775 ≈ 1.127,
			// widening the canvas about 13% while its height stays.
			float widthScale = (float)Screen.width / (float)Screen.height;
			widthScale = widthScale / 1.775f;
			
			rect.sizeDelta = new Vector2(rect.sizeDelta.x * widthScale, rect.sizeDelta.y);
		}
		
		//Make sure all the objects in the enableOnEnter list have Awake called (so component initialization happens)
		foreach(GameObject go in enableOnEnter)
		{
			MenuUIBase ui = go.GetComponent<MenuUIBase>();
			
			if(ui != null)
				ui.Init();
		}
	}
	
	public virtual void OnMenuActivate()
	{
		menuActive = true;
		// Stays true for half a second, until UnStupidMenus runs.
		menuLoading = true;
		
		//Activate/deactivate objects in list
		foreach(GameObject go in enableOnEnter)
		{
			MenuUIBase ui = go.GetComponent<MenuUIBase>();
			
			if(ui != null)
				ui.Open();
			else
				go.SetActive(true);
		}
		
		//Spawn child
		if(childMenuPrefabName != null && childMenuPrefabName != string.Empty)
		{
			// Spawning completes through OnChildMenuSpawned, possibly after this menu has been
			// deactivated.
			MenuManager.Instance.MenuFactory.SpawnMenu(childMenuPrefabName, OnChildMenuSpawned);
		}
		
		Invoke("UnStupidMenus", .5f); //I AM SO SORRY FOR THIS
	}
	
	protected void UnStupidMenus()
	{
		menuLoading = false;
	}
	
	public virtual void OnMenuDeactivate()
	{
		menuActive = false;
		viewingChild = false;
		
		//Activate/deactivate objects in list
		foreach(GameObject go in enableOnEnter)
		{
			MenuUIBase ui = go.GetComponent<MenuUIBase>();

			if(ui != null)
				ui.Close();
			else
				go.SetActive(false);
		}
		
		//Clean up child
		if(childMenu != null)
		{
			MenuManager.Instance.MenuFactory.DespawnMenu(childMenu);
		}
	}
	
	protected virtual void OnChildMenuSpawned(Menu menu, int callbackIndex)
	{
		// A child arriving after deactivation is not kept as childMenu.
		if(menuActive)
		{
			childMenu = menu;
			
			// A scale of -1 places the child offsetSize.y below; with offsetSize.y = 10 it sits 10
			// units lower.
			PositionVertical(menu, this, -1f);
		}
		else
		{
			OnMenuDeactivate();
		}
	}
	
	//Parent is responsible for moving the child correctly
	public virtual bool OnSwipeVertical(float swipeValue)
	{
		//If we are at the bottom, and there is a child, swipe it
		if(viewingChild && childMenu.OnSwipeVertical(swipeValue))
			return true;
		
		// The child has already had first chance at the swipe. Positive swipes move into the child
		// and others move back. TransitionToMenu runs before the child is activated, and the
		// manager hears NotifyStopped 0.1s later.
		if(swipeValue > 0f)
		{
			//If at the top, and there is a child, swipe it
			if(!viewingChild && childMenu != null)
			{
				viewingChild = true;
				MenuManager.Instance.TransitionToMenu(childMenu);
				childMenu.OnMenuActivate();
				Invoke("NotifyReady", .1f);
				return true;
			}
		}
		else 
		{
			//If at the bottom, go back to this menu
			if(viewingChild)
			{
				viewingChild = false;
				MenuManager.Instance.TransitionToMenu(this);
				childMenu.OnMenuDeactivate();
				Invoke("NotifyReady", .1f);
				return true;
			}
		}
		
		return false;
	}
	
	protected void NotifyReady()
	{
		MenuManager.Instance.NotifyStopped();
	}
	
	//Child is responsible for not moving, and passing the swipe up
	public virtual bool OnSwipeHorizontal(float swipeValue)
	{
		// Closing on swipe takes precedence over passing the swipe to a child.
		if(closeMenuOnSwipe)
		{
			MenuManager.Instance.CloseCurrentMenu();
			return true;
		}
		
		return viewingChild && childMenu.OnSwipeHorizontal(swipeValue);
	}
	
	private void PositionVertical(Menu menu, Menu relativeTo, float offsetScale)
	{
		float offset = menu.offsetSize.y * offsetScale;
		
		menu.transform.position = relativeTo.transform.position + new Vector3(0f, offset, 0f);
	}
	
	//UTILITY METHODS
	#region Utility
	public static bool ScreenPositionOverRectTransform(RectTransform trans, Vector2 screenPos)
	{
		//Convert touch position to world space
		Vector3 pos;
		
	    // Edges count as outside, and comparing against corners 0, 1 and 2 treats the rect as
	    // axis-aligned.
	    RectTransformUtility.ScreenPointToWorldPointInRectangle(trans, screenPos, Camera.main, out pos);
		
		Vector3[] corners = new Vector3[4];
		trans.GetWorldCorners(corners);
		
		//Compare with corners
		return (pos.x > corners[0].x && pos.x < corners[2].x && pos.y > corners[0].y && pos.y < corners[1].y);
	}
	#endregion

	//Used by tutorial system
	public virtual bool SelectButtonByName(string gameObjectName)
	{
		return viewingChild && childMenu.SelectButtonByName(gameObjectName);
	}
}
