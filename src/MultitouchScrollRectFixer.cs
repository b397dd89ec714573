/*
 * Turns off this object's ScrollRect horizontal and vertical scrolling while two or more touches
 * are down, then restores the settings captured when it was first found; it does nothing while a
 * tooltip is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultitouchScrollRectFixer : MonoBehaviour {

	protected ScrollRect sr = null;

	private bool horiz = false;
	private bool vert = false;

	// Update is called once per frame
	private void Update() {
		if (ToolTipManager.Instance != null && ToolTipManager.Instance.IsToolTipActive) {
			return;
		}

		if (sr == null) {
			sr = gameObject.GetComponent<ScrollRect>();

			if (sr != null) {
				horiz = sr.horizontal;
				vert = sr.vertical;
			}
		}

		if (sr != null) {
			if (Input.touchCount >= 2) {
				sr.horizontal = false;
				sr.vertical = false;
			}
			else {
				sr.horizontal = horiz;
				sr.vertical = vert;
			}
		}
	}
}
