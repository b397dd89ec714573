/*
 * Shows an item's name and the levels where it drops, and opens the "WhereToFind" window for the
 * id stored by Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemSourcesPanelUI : MonoBehaviour
{
	public Text itemNameText;
	public LootDropSourcesList dropSourcesList;
	protected int myItemID = -1;

	public void Init(int itemID) {
		myItemID = itemID;

		LootItem item = LootItem.GetItemById(myItemID);
		if (item != null) {
			itemNameText.text = item.name;
		}

		if (dropSourcesList != null) {
			// The drop list is initialised before every update. The name text is left unchanged if
			// the id resolves to no item.
			dropSourcesList.Init();
			dropSourcesList.UpdateList(LevelLoader.GetLevelsWhereItemDrops(myItemID, true));
		}
	}

	public void OnWhereToFindClick() {
		UIStateManager.Instance.PushCurrentSceneVar("WhereToFindItemID", myItemID.ToString());
		UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "WhereToFind");
	}
}
