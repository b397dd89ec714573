using System;
using UnityEngine.UI;

/// <summary>
/// Which text fields of a description panel show which part of an item's tooltip. A field left
/// empty is not shown.
/// </summary>
[Serializable]
public class ToolTipSettings
{
	public Text nameText;
	public Text descriptionText;
	public Text requiredLevelText;
}
