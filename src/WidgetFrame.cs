using System;
using UnityEngine;

/// <summary>
/// One widget slot of a window: the WidgetSet key of the widget to spawn and the rect it is
/// parented into.
/// </summary>
[Serializable]
public class WidgetFrame
{
	public string widgetKey;
	public RectTransform rect;
}
