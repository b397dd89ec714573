// Stand-in for the Unity engine API (TMPro.TextMeshPro).
namespace TMPro
{
	public class TextMeshPro : TMP_Text
	{
	}
}
