/*
 * Popup for insufficient gold: yes closes it and starts the buy-gold popup, while no or Escape
 * only closes it.
 */
using UnityEngine;

public class NotEnoughGoldUI : MenuUIBase
{
    public void HandleYesClick()
    {
        Close();
        GameMoneyPopupUI.StartBuyGoldPopup();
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
