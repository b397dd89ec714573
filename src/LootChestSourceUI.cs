/*
 * Shows either the regular or the premium chest graphic, according to the flag passed to Init, and
 * the go button pushes the LootChests window onto the current scene.
 */
using UnityEngine;


public class LootChestSourceUI : MonoBehaviour {

	[SerializeField]
	public GameObject regularChest;
	[SerializeField]
	public GameObject premiumChest;
	protected bool premiumChestFlag;

	public void Init(bool isPremium) 
	{
		premiumChestFlag = isPremium;
		regularChest.SetActive(!premiumChestFlag);
		premiumChest.SetActive(premiumChestFlag);
	}

	public void OnGoButtonClick()
	{
		UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "LootChests");
	}
} //end class
