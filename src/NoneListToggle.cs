using UnityEngine;

public class NoneListToggle : MonoBehaviour {

	public RectTransform listParent;

	// Update is called once per frame
	private void Update() {
		if (listParent != null) {
			// Active only while the list parent has no children, serving as the empty-list marker.
			gameObject.SetActive((listParent.childCount <= 0));
		}
	}
}
