/// <summary>
/// The tutorials the code asks for by name. Levels name theirs by number in the level data
/// (startTutorialId, endTutorialId), which may use ids beyond these.
/// </summary>
public enum TutorialId
{
	MapCallToAction = 0,
	MissionPreview = 1,
	FighterDiscs = 2,
	FighterUnlock = 3,
	JetFirstShown = 4,
	EquipScreen = 5,
	XpAndLevels = 6,
	Chests = 7,
	LootScreen = 8,
	CraftingIntro = 9,
	Crafting = 10,
	VictoryScreen = 11,
	MainUIHub = 12,
	LowHealth = 13,
	MapRecovery = 14,
	Command = 15,
	StoreAndVendors = 16
}
