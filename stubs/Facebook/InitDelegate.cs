// Plain stand-in for the Facebook SDK: called when FB.Init has finished.
namespace Facebook.Unity
{
	public delegate void InitDelegate();
}
