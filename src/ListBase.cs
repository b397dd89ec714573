using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.ObjectModel;

public delegate void OnListItemSelected(ListItemBase listItem);

/// <summary>
/// Fills listGrid with item prefabs and grows the grid's height row by row. It can add entries in
/// delayed batches (bounce loading) and hide items well out of view.
/// </summary>
public class ListBase : MonoBehaviour
{
	public GridLayoutGroup listGrid;
	[HideInInspector] protected RectTransform listGridTrans;
	public ListItemBase listItemPrefab;
	public OnListItemSelected OnSelected;
	public bool hideCulledListItems = false;

	/// <summary>
	/// Index into listItems of the first item not culled above the view; moved only by
	/// UpdateCulledListItems and reset by Clear.
	/// </summary>
	protected int topListItemIndex = 0;
	/// <summary>
	/// Height of the last item measured as visible; zero until then, so the first culling pass uses
	/// the bare view rect.
	/// </summary>
	private float listItemSize = 0.0f;

	public bool bounceLoadingEnabled = false;
	public int listItemCountStart = 10;
	public int listItemCountToAddOnBump = 10;
	private const int REQUIRED_SCROLL_CHANGES = 5;
	protected int addedItemIndex = 0;

	protected bool initialized = false;

	protected List<ListItemBase> listItems = new List<ListItemBase>();
	/// <summary>
	/// Read-only wrapper over the live list, so it reflects later adds and clears.
	/// </summary>
	public ReadOnlyCollection<ListItemBase> ListItems { get { return listItems.AsReadOnly(); } }
	
	/// <summary>
	/// Subclasses supply the entry count; at 0 UpdateList adds nothing.
	/// </summary>
	public virtual int ListEntryCount { get { return 0; } }

	/// <summary>
	/// Safe to call repeatedly. Without it listGridTrans stays null and AddListEntry never resizes
	/// the grid.
	/// </summary>
	public void Init()
	{
		if (!initialized) {
			initialized = true;
			listGridTrans = listGrid.transform as RectTransform;
		}
	}

	public virtual ListItemBase UpdateList()
	{
		Clear();

		addedItemIndex = 0;
		// With bounce loading only the first batch is added here; the rest arrive through
		// ContinueAddingItems.
		return AddItems(bounceLoadingEnabled ? listItemCountStart : ListEntryCount);
	}

	public ListItemBase AddListEntry(int index = 0)
	{
		ListItemBase newPrefab = GetListItemPrefabOverride(index);
		ListItemBase listItem = Instantiate(newPrefab != null ? newPrefab : listItemPrefab);
		InitListEntry(listItem, index);

		// set list height
		float rows = Mathf.Ceil(listGrid.transform.childCount / (float)listGrid.constraintCount);

		// Rows count the grid's children after the new item was parented, e.g. 11 children in 4
		// columns give 3 rows and a height of 3 × (cell height + spacing).
		if (listGridTrans != null) {
			listGridTrans.sizeDelta = new Vector2(listGridTrans.sizeDelta.x, (listGrid.cellSize.y + listGrid.spacing.y) * rows);
		}

		listItems.Add(listItem);
		return listItem;
	}

	protected virtual ListItemBase GetListItemPrefabOverride(int index)
	{
		return null;
	}

	protected virtual void InitListEntry(ListItemBase listEntry, int index)
	{
		listEntry.onSelected += OnListItemSelected;
		listEntry.transform.SetParent(listGrid.transform, false);
	}

	protected virtual void OnListItemSelected(ListItemBase listItem)
	{
		if (OnSelected != null) {
			OnSelected(listItem);
		}
	}

	public virtual void Clear()
	{
		// clean old entries
		for (int i = listGrid.transform.childCount - 1; i >= 0; --i)
		{
			// DestroyImmediate rather than Destroy, so childCount drops at once and the row count
			// in AddListEntry ignores old entries. Walking backwards keeps child indices valid.
			GameObject.DestroyImmediate(listGrid.transform.GetChild(i).gameObject);
		}

		listItems.Clear();
		topListItemIndex = 0;
	}

	void Update()
	{
		if (hideCulledListItems) {
			UpdateCulledListItems();
		}
	}

	/// <summary>
	/// This gets called whenever the scroll bar changes.
	/// </summary>
	/// <param name="value"></param>
	public void OnScrollValueChanged(Vector2 value)
	{
		HandleScrollValueChanged(value);
	}

	protected virtual void HandleScrollValueChanged(Vector2 value)
	{
	}

	protected virtual ListItemBase AddItems( int count )
	{
		ListItemBase newlySelectedItem = null;

		int entryCount = ListEntryCount;

		// addedItemIndex carries over between batches and stops at the entry count.
		for( int i = 0; i < count && addedItemIndex < entryCount; ++i )
		{
			ListItemBase item = AddListEntry(addedItemIndex);
			// If several added items report selected, the last one is returned; null when none do.
			if( item.IsSelected )
			{
				newlySelectedItem = item;
			}

			// one more
			++addedItemIndex;
		}
		
		// Check to see if we're loading more here and if there are MORE items in the list to load
		if( bounceLoadingEnabled && ( listItems.Count < ListEntryCount ) )
		{
			// Delay time of loading the next group of items
			Invoke( "ContinueAddingItems", 0.1f );
		}

		return newlySelectedItem;
	}

	// Callback for loading more items into our list on bounce loads
	protected void ContinueAddingItems()
	{
		// Invoked by name, so renaming this method stops bounce loading. Each batch schedules the
		// next until every entry is added.
		AddItems( listItemCountToAddOnBump );
	}

	/// <summary>
	/// Four passes in list order: re-show items scrolled back in above topListItemIndex, hide items
	/// above the view, show the visible run, then hide items below it until one is not below.
	/// Assumes listItems runs top to bottom. The view rect is widened by two item heights each way.
	/// </summary>
	private bool UpdateCulledListItems()
	{
		int activeListItems = 0;

		Vector3[] corners = new Vector3[4];
		this.GetComponent<RectTransform>().GetWorldCorners(corners);

		// lower-left
		corners[0].y -= (listItemSize * 2);
		// upper-left
		corners[1].y += (listItemSize * 2);

		Vector3[] childCorners = new Vector3[4];

		// previous items
		for (int i = topListItemIndex - 1; i >= 0; i--)
		{
			ListItemBase item = listItems[i];
			item.GetComponent<RectTransform>().GetWorldCorners(childCorners);
			if (childCorners[0].y < corners[1].y) // lower corner of child is below the top of our rect. should be visible
			{
				if (!item.enabled)
				{
					item.enabled = true;
					item.OnListItemShown();
				}
				// The re-shown item becomes the new top.
				topListItemIndex--;
			}
			else // this and subsequent items are not visible
			{
				break;
			}
		}

		int index = topListItemIndex;
		// until last_visible_item, set visibility
		for (; index < listItems.Count; index++)
		{
			ListItemBase item = listItems[index];
			item.GetComponent<RectTransform>().GetWorldCorners(childCorners);
			if (childCorners[0].y > corners[1].y) // lower corner of child is above the top of our rect. not visible
			{
				if (item.enabled)
				{
					// turn this off before we disable it so they can run hidden code
					item.OnListItemHidden();
					item.enabled = false;
				}
				topListItemIndex++;
			}
			else // no longer hidden
			{
				break;
			}
		}

		for (; index < listItems.Count; index++)
		{
			ListItemBase item = listItems[index];
			item.GetComponent<RectTransform>().GetWorldCorners(childCorners);
			if (childCorners[1].y > corners[0].y) // upper corner of child is above the bottom of our rect. should be visible
			{
				if (!item.enabled)
				{
					item.enabled = true;
					item.OnListItemShown();
				}
				activeListItems++;
				// Remembered for widening the band on the next pass.
				listItemSize = childCorners[1].y - childCorners[0].y;
			}
			else // visible list is finished
			{
				break;
			}
		}

		for (; index < listItems.Count; index++)
		{
			ListItemBase item = listItems[index];
			item.GetComponent<RectTransform>().GetWorldCorners(childCorners);
			if (childCorners[1].y < corners[0].y) // upper corner of child is below the bottom of our rect. not visible
			{
				if (item.enabled)
				{
					// turn this off before we disable it so they can to run hidden code.
					item.OnListItemHidden();
					item.enabled = false;
				}
			}
			else // no longer hidden, stop
			{
				break;
			}
		}
		
		// True when the list is empty or at least one item lies in the band.
		return listItems.Count <= 0 || activeListItems > 0;
	}
}
