/*
 * Scales each grid cell of a horizontal scroll view by how far it sits from the view's centre.
 * Update re-reads the ScrollRect, its content's GridLayoutGroup and this object's rect every
 * frame. ScrollValChanged feeds the horizontal scroll position into DoScaling, which pads the grid
 * and passes each ScalingInventoryListItem a value between 0 and 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListElementScaler : MonoBehaviour 
{
	protected GridLayoutGroup grid;
	protected RectTransform gridRect;
	protected ScrollRect sr;
	public float scaleFactor = 1.5f;
	public float falloff = 1.5f;
	protected bool first = true;

	void Update () {
		sr = gameObject.GetComponent<ScrollRect>();
		if(sr && sr.content)
		{
			grid = sr.content.gameObject.GetComponent<GridLayoutGroup>();
			gridRect = gameObject.GetComponent<RectTransform>();
		}
	}

	public void ScrollValChanged(Vector2 v)
	{
		if(sr != null)
		{
			DoScaling(v.x);
		}
	}

	public void DoScaling(float inVal)
	{
		if(grid != null)
		{
			// Padding each side by half the view width minus half a cell lets the first and last
			// cells reach the middle of the view at the scroll ends.
			grid.padding.left = (int)((gridRect.rect.width / 2.0f) - (grid.cellSize.x / 2.0f));
			grid.padding.right = grid.padding.left;
		}

		if(sr != null)
		{
			float ind = inVal;
			// Example: with 5 children, a scroll of 0.5 maps to 2.5, the centre of child 2.
			ind = MathUtils.Map(ind, 0, 1, (0 + 0.5f), (grid.transform.childCount - 0.5f)); //Maps a 0-1 scroll value to the corresponding span across the items

			//Adjust the scale for any child objects in the grid
			for(int c = 0; c < grid.transform.childCount; c++)
			{
				Transform t = grid.transform.GetChild(c);
				if(t != null)
				{
					GameObject o = t.gameObject;

					//Get scale, 
					float scl = Mathf.Abs(ind - (c + 0.5f));
					scl = Mathf.Clamp(scl, 0, falloff);
					scl = MathUtils.Map(scl, 0, falloff, 0, 1);

					ScalingInventoryListItem item = o.GetComponent<ScalingInventoryListItem>();

					if(item != null)
					{
						item.DoScale(scl);
					}
				}
			}
		}
	}
}
