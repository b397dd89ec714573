/// <summary>
/// The free-gems offer: confirming shows the offer wall's main menu placement and closes.
/// </summary>
public class TapJoyConfirmation : BaseWindow
{
	public void HandleConfirmClick()
	{
		TapJoyManager.LaunchMainMenuPlacement();
		OnClose();
	}
}
