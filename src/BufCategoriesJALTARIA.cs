/*
 * Defines the game's own buff categories by building BufGroup.BufCategory objects inside the
 * CreateMoreBufCategories override, so the BufCategories base need not name them. The new objects
 * are not stored here, so any effect comes from the BufCategory constructor itself.
 */
using UnityEngine;

// You can subclass this to add more categories without forcing the base to know about specific categories
public class BufCategoriesJaltaria : BufCategories
{
	public override void CreateMoreBufCategories()
	{
		// Deflection, Freezes and Electrified use REFRESH, Water and every Resist category use
		// STRONGEST, and CosmicShield alone uses NEWEST; every category passes 0 as its third
		// argument.
		new BufGroup.BufCategory("Deflection", BufGroup.ApplicationType.REFRESH, 0);
		new BufGroup.BufCategory("Freezes", BufGroup.ApplicationType.REFRESH, 0);
		new BufGroup.BufCategory("Electrified", BufGroup.ApplicationType.REFRESH, 0);
		new BufGroup.BufCategory("Water", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("ResistSlashing", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("ResistPiercing", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("ResistCrushing", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("ResistPhysical", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("ResistEnergy", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("ResistFire", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("ResistIce", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("ResistElectric", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("ResistWind", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("ResistEarth", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("ResistPoison", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("ResistLight", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("ResistDark", BufGroup.ApplicationType.STRONGEST, 0);
		new BufGroup.BufCategory("CosmicShield", BufGroup.ApplicationType.NEWEST, 0);
	}
}
