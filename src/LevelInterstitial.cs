/*
 * A campaign level whose result doesn't affect player score and shows no replay ghost.
 */
using UnityEngine;

public class LevelInterstitial : LevelCampaign
{
	public override bool LevelAffectsPlayerScore
	{
		get
		{
			return false;
		}
	}

	public override bool LevelReplayGhostEnabled
	{
		get
		{
			return false;
		}
	}
}
