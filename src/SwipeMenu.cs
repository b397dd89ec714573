/// <summary>
/// A menu page of the swiped main menu (items, pets). While it is the root menu, horizontal swipes
/// still move between pages. It opens before login too: its 3D menu opens it once, when entered.
/// </summary>
public class SwipeMenu : MenuUIBase
{
	public override bool MenuAcceptsSwipes { get { return true; } }

	public override bool IsAllowedBeforeLogin { get { return true; } }
}
