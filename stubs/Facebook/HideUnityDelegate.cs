// Plain stand-in for the Facebook SDK: called when the SDK hides or shows the game.
namespace Facebook.Unity
{
	public delegate void HideUnityDelegate(bool isUnityShown);
}
