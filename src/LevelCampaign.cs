/*
 * Plays a fixed, ordered list of level segments, keeping only a sliding window of them loaded. It
 * chains the first two spawns through OnInitialSegmentSpawned and then spawns further names as the
 * player enters camera volumes. Entering the front volume spawns the previous name, and the others
 * spawn the next one. firstSegmentIndex and nextSegmentIndex bound the requested names within
 * levelSegmentNames, and RemoveLeadingSegments keeps the first in step as old segments are
 * dropped. The class also scores the run, where a lower mission time is better.
 */
using System;
using UnityEngine;

public class LevelCampaign : Level
{
	[HideInInspector]
	public string[] levelSegmentNames;
	/// <summary>
	/// Index into levelSegmentNames of the front loaded segment; it rises as leading segments are
	/// removed and falls when an earlier name is spawned again.
	/// </summary>
	protected int firstSegmentIndex;
	/// <summary>
	/// Index of the next name to request at the back of the window.
	/// </summary>
	protected int nextSegmentIndex;

	public override GameMode GameMode
	{
		get
		{
			return GameMode.CAMPAIGN;
		}
	}

	public override float StartingTime
	{
		get
		{
			return 0f;
		}
	}

	protected void SpawnLevelSegment(int levelSegmentIndex, OnLevelSegmentSpawned callback, int callbackIndex)
	{
		// Indices past the end of the list are ignored silently, so callers may ask beyond the
		// last name.
		if (levelSegmentNames.Length > levelSegmentIndex)
		{
			string mergedLevelSegmentName = GetMergedLevelSegmentName(levelSegmentNames[levelSegmentIndex]);
			levelSegmentFactory.SpawnLevelSegment(zoneName, mergedLevelSegmentName, callback, callbackIndex);
		}
	}

	protected override void SpawnInitialLevelSegments()
	{
		SpawnLevelSegment(0, OnInitialSegmentSpawned, 0);
	}

	protected override void OnInitialSegmentSpawned(LevelSegment segment, int index)
	{
		base.OnInitialSegmentSpawned(segment, index);
		// The loaded count drives the chain: at 1, name 1 is requested and nextSegmentIndex
		// becomes 2, and at 2 the initial spawn is finished.
		if (loadedSegments.Count < 2)
		{
			nextSegmentIndex = loadedSegments.Count + 1;
			SpawnLevelSegment(loadedSegments.Count, OnInitialSegmentSpawned, loadedSegments.Count);
		}
		else
		{
			OnAllInitialLevelSegmentsSpawned();
		}
	}

	protected override int RemoveLeadingSegments(int index)
	{
		int removedCount = base.RemoveLeadingSegments(index);
		firstSegmentIndex += removedCount;
		return removedCount;
	}

	protected override void PlayerEnteredCameraVolume(int index)
	{
		if (index == 0)
		{
			// Index 0 is the front segment, so the name just before the window is spawned there,
			// with callback index 0.
			if (firstSegmentIndex > 0)
			{
				firstSegmentIndex--;
				SpawnLevelSegment(firstSegmentIndex, OnLevelSegmentSpawned, 0);
			}
		}
		else
		{
			// requestedCount counts the names from firstSegmentIndex up to those already
			// requested. With first 0 and next 3, requestedCount is 3, and entering index 1
			// requests name 3.
			int requestedCount = nextSegmentIndex - firstSegmentIndex;
			if (nextSegmentIndex < levelSegmentNames.Length && index + 2 >= requestedCount)
			{
				SpawnLevelSegment(nextSegmentIndex, OnLevelSegmentSpawned, requestedCount);
				nextSegmentIndex++;
			}
		}
	}

	public override void GetLevelScoreTimeMetrics(out float timeValue, out float maxTimeValue, out float starRequirement)
	{
		// The timer is rounded up, so 41.2 seconds counts as 42.
		timeValue = Mathf.Ceil(GameManager.Instance.MissionTimer);
		// A run slower than the requirement stretches the scale to its own time, so 75 against 60
		// gives a maximum of 75.
		maxTimeValue = Mathf.Max(StarTimeRequirement, timeValue);
		starRequirement = StarTimeRequirement;
	}

	public override int CalculateLevelScore()
	{
		return (int)Mathf.Ceil(CalculateCompletionScoreValue() + CalculateBotScoreValue() + CalculateTimeScoreValue() + GetLevelStarBonusValue());
	}

	public static bool GotBotKillStar(LevelDetails level, ScoredLevelStatus levelStatus)
	{
		return levelStatus.CalculateBotKillPercentage() >= level.starBotKillPercent;
	}

	public override bool GotTimeStar()
	{
		float timeValue;
		float maxTimeValue;
		float starRequirement;
		GetLevelScoreTimeMetrics(out timeValue, out maxTimeValue, out starRequirement);
		// Lower is better here, so time at or under the requirement earns the star.
		return timeValue <= starRequirement;
	}

	public static bool GotTimeStar(LevelDetails level, ScoredLevelStatus levelStatus)
	{
		return Mathf.Ceil(levelStatus.timeRemainingOrElapsed) <= level.starTimeRequirement;
	}

	public static bool GotLevelCompletionStar(LevelDetails level, ScoredLevelStatus levelStatus)
	{
		// Any non-negative score counts as completion.
		return levelStatus.score >= 0;
	}

	public override LevelStatus GetLevelStatus()
	{
		ScoredLevelStatus scoredLevelStatus = new ScoredLevelStatus(null);
		if (GotNoDamageBonus())
		{
			scoredLevelStatus.score = CalculateLevelScoreWithNoDamageBonus();
		}
		else
		{
			scoredLevelStatus.score = CalculateLevelScore();
		}
		scoredLevelStatus.botsKilled = GameManager.Instance.BotsKilled;
		scoredLevelStatus.botSpawnCount = LevelDetails.botCount;
		scoredLevelStatus.botScore = GameManager.Instance.BotScore;
		scoredLevelStatus.timeRemainingOrElapsed = GameManager.Instance.MissionTimer;
		scoredLevelStatus.maxComboCount = Player.MaxComboCount;
		scoredLevelStatus.noDamageBonus = GameManager.Instance.NoDamageThisRun;
		scoredLevelStatus.reviveCount = GameManager.Instance.ReviveCount;
		return scoredLevelStatus;
	}

	public override void Cleanup()
	{
		base.Cleanup();
		// The window restarts at name 0, and the initial chain sets nextSegmentIndex again.
		firstSegmentIndex = 0;
		SpawnLevelSegment(0, OnInitialSegmentSpawned, 0);
	}

	public override int GetLevelSeed()
	{
		return 0;
	}

	public override string GetLevelSegmentStringForHash()
	{
		string segmentString = string.Empty;
		// Names are joined in order with no separator.
		foreach (string segmentName in levelSegmentNames)
		{
			segmentString += segmentName;
		}
		return segmentString;
	}
}
