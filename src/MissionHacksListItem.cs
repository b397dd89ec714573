using UnityEngine.UI;

/// <summary>
/// Row of the mission hacks list: one level of one zone.
/// </summary>
public class MissionHacksListItem : ListItemBase
{
	public Text levelText;
	public UnityEngine.GameObject selectedIndicator;

	public LevelLoader.ZoneDetails ZoneDetails { get; protected set; }
	public LevelDetails LevelDetails { get; protected set; }

	protected bool isSelected;

	public override bool IsSelected
	{
		get { return isSelected; }
		set
		{
			isSelected = value;
			if (selectedIndicator != null)
			{
				selectedIndicator.SetActive(value);
			}
		}
	}

	public void Init(LevelLoader.ZoneDetails zone, LevelDetails level)
	{
		ZoneDetails = zone;
		LevelDetails = level;
		if (levelText != null)
		{
			// e.g. "city 12 city12"
			levelText.text = zone.name + " " + level.levelNum + " " + level.key;
		}
	}
}
