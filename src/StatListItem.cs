using UnityEngine;

/// <summary>
/// List row for a stat. The stat icons are shared by all rows and come from the mode manager's
/// stat icon prefab.
/// </summary>
public class StatListItem : ListItemBase
{
	public static Sprite[] statIcons;

	public static void InitIconsFromPrefab(SpriteList prefab)
	{
		statIcons = prefab.spriteList;
	}
}
