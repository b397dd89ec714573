/*
 * Base for list entries. A click raises onSelected with this item, each frame decides whether a
 * touch should open a tooltip, and the item hides or restores its children when a list culls it.
 * Tooltip handling runs only when a subclass makes CanShowToolTip return true.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ListItemBase : MonoBehaviour
{
	public OnListItemSelected onSelected;

	public RectTransform[] tooltipExclusionRects;

	protected bool touchInputWasActive;
	protected bool modalToolTipPrimed;

	protected MenuUIBase parentMenu;
	protected List<GameObject> disabledChildObjects = new List<GameObject>();

	public virtual bool CanShowToolTip { get { return false; } }
	public virtual bool IsToolTipModal
	{
		get
		{
			if (parentMenu == null)
			{
				// The parent lookup is kept once found; a null result is looked up again on the
				// next call.
				parentMenu = GetComponentInParent<MenuUIBase>();
			}
			return parentMenu != null && parentMenu.AreToolTipsModal;
		}
	}
	public virtual bool IsSelected { get { return false; } set { } }

	/// <summary>
	/// This method gets called when a button associated with this item has been clicked. 
	/// It calls the onSelected event with a reference to this instance.
	/// </summary>
	public void Selected()
	{
		if (onSelected != null)
			onSelected(this);
	}

	public virtual void DisplayToolTip()
	{
	}

	/// <summary>
	/// Passes this item's rect, the touch position and tooltipExclusionRects to InputUtils.
	/// </summary>
	protected bool CheckForToolTipInput(Vector3 pos)
	{
		return InputUtils.CheckForRectInput(GetComponent<RectTransform>(), pos, tooltipExclusionRects);
	}

	protected virtual void Update()
	{
		// Handle Tooltip Input
		if (CanShowToolTip)
		{
			bool touchInputActive = InputUtils.TouchInputActive;
			if (IsToolTipModal)
			{
				// Must be fresh input starting on the object
				if (touchInputActive && !touchInputWasActive)
				{
					modalToolTipPrimed = CheckForToolTipInput(InputUtils.TouchScreenPos);
				}
				// Input release primes the touch
				else if (modalToolTipPrimed && !touchInputActive && touchInputWasActive)
				{
					if (CheckForToolTipInput(InputUtils.TouchScreenPos))
					{
						DisplayToolTip();
					}
					modalToolTipPrimed = false;
				}
			}
			else if (touchInputActive && !touchInputWasActive)
			{
				if (CheckForToolTipInput(InputUtils.TouchScreenPos))
				{
					DisplayToolTip();
				}
			}
			// The previous-frame state drives the press and release edge checks, and it only
			// changes while CanShowToolTip is true.
			touchInputWasActive = touchInputActive;
		}
	}

	public virtual void OnListItemShown()
	{
		foreach (GameObject childObject in disabledChildObjects)
		{
			childObject.SetActive(true);
		}
		disabledChildObjects.Clear();
	}

	/// <summary>
	/// Only children active at hide time are recorded, so OnListItemShown reactivates exactly those
	/// and leaves children that were already inactive off.
	/// </summary>
	public virtual void OnListItemHidden()
	{
		foreach (Transform child in transform)
		{
			GameObject childObject = child.gameObject;
			if (childObject.activeSelf)
			{
				disabledChildObjects.Add(childObject);
				childObject.SetActive(false);
			}
		}
	}
}
