/*
 * Opens and closes the character equip menu as a MenuUIBase. Opening sets store mode, hides the
 * menu's player, refreshes previews, then activates equipMenu. Closing clears store mode and
 * deactivates the menu. It shows the player again only when CheckUpdateCharacter returns false for
 * the selected character. Open and Close run these steps before the base call.
 */
using UnityEngine;

public class EquipPanelMenuWrapper : MenuUIBase
{
    public MenuCharacter equipMenu;

    public void OpenEquipPanel()
    {
        MenuUIManager.Instance.StoreMode = true;

        MenuManager.Instance.Player.IsVisible = false;

        MenuManager.Instance.RefreshPreviews();

        equipMenu.gameObject.SetActive(true);
        // The menu's GameObject is activated before OnMenuActivate runs, and on close
        // OnMenuDeactivate runs before it is deactivated.
        equipMenu.OnMenuActivate();
    }

    public void CloseEquipPanel()
    {
        MenuUIManager.Instance.StoreMode = false;

        equipMenu.OnMenuDeactivate();
        equipMenu.gameObject.SetActive(false);

        if (!MenuManager.Instance.Player.CheckUpdateCharacter(CharacterManager.Instance.SelectedCharacter))
        {
            MenuManager.Instance.Player.IsVisible = true;
        }
    }

    public override void Open()
    {
        OpenEquipPanel();
        base.Open();
    }

    public override void Close()
    {
        CloseEquipPanel();
        base.Close();
    }

    public void HandleToggleEquipMenuClick()
    {
        // Toggling goes through the base ToggleActive rather than calling Open or Close directly.
        ToggleActive();
    }
}
