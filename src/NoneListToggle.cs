using UnityEngine;

public class NoneListToggle : MonoBehaviour {

	public RectTransform listParent;

	// Update is called once per frame
	private void Update() {
		if (listParent != null) {
			// Its children, the empty-list marker, are active only while the list parent has no
			// children. This object stays active, so Update keeps checking.
			foreach (Transform marker in transform) {
				marker.gameObject.SetActive((listParent.childCount <= 0));
			}
		}
	}
}
