// Stand-in for the Unity engine API (UnityEngine.UI.Mask).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Mask : UIBehaviour
	{
	}
}
