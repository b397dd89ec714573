// Stand-in for the Unity engine API (TMPro.TextMeshProUGUI).
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text
	{
	}
}
