/*
 * Popup for insufficient gems: yes closes it and starts the buy-gems popup, while no or Escape
 * only closes it.
 */
using UnityEngine;

public class NotEnoughGemsUI : MenuUIBase
{
    public void HandleYesClick()
    {
        Close();
        BuyGemsPanelUI.StartBuyGemsPopup();
    }

    public void HandleNoClick()
    {
        Close();
    }

    public void OnGUI()
    {
        if (Event.current.type == EventType.keyDown && Event.current.keyCode == KeyCode.Escape)
        {
            HandleNoClick();
        }
    }
}
