using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the framed icons (loot items, characters, bots). Init places the icon into a frame rect
/// and hands the source to ApplySource, which each icon type reads in its own way.
/// </summary>
public class IconBase : MonoBehaviour
{
	public Image iconImage;
	public Image backgroundImage;
	public Image frameImage;
	public Image maskImage;

	/// <summary>
	/// Scaled as a whole, so the frame, background and icon grow together.
	/// </summary>
	public Transform scaleParent;

	/// <summary>
	/// Set by DisplayToolTip overrides once a tooltip for this icon is shown.
	/// </summary>
	protected bool isTooltipDisplaying;

	public bool IsSelected { get; set; }

	/// <summary>
	/// The icon is parented into parent without keeping its world position, so it takes the
	/// frame's layout. A null parent leaves it where it is.
	/// </summary>
	public void Init(object source, RectTransform parent, bool selected = false)
	{
		if (parent != null)
		{
			transform.SetParent(parent, false);
		}
		IsSelected = selected;
		ApplySource(source);
	}

	protected virtual void ApplySource(object _source)
	{
	}

	/// <summary>
	/// rectOverride anchors the tooltip to another rect (e.g. the list row) instead of the icon.
	/// </summary>
	public virtual void DisplayToolTip(RectTransform rectOverride = null)
	{
	}
}
