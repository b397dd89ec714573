/// <summary>
/// A menu page of the swiped main menu (items, pets). While it is the root menu, horizontal swipes
/// still move between pages.
/// </summary>
public class SwipeMenu : MenuUIBase
{
	public override bool MenuAcceptsSwipes { get { return true; } }
}
