/*
 * Builds an endless level as a chain of randomly picked segments, and keeps its timing, scoring
 * and star checks. Segments are added ahead of the player as camera volumes are entered. Each pick
 * follows the open door's direction, any segment-group rules, a short no-repeat window and a turn
 * limit. Once enough segment weight has built up, a checkpoint goes in: it raises bot level,
 * resets per-stretch state and is later given a shrinking time bonus. Every random choice comes
 * from one generator seeded by the server day, so the order of calls decides the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class LevelEndless : Level
{
	[HideInInspector]
	public string[] startSegmentNames;

	[HideInInspector]
	public string[] rightLevelSegmentNames;

	[HideInInspector]
	public string[] upLevelSegmentNames;

	[HideInInspector]
	public string[] downLevelSegmentNames;

	[HideInInspector]
	public string[] rightCheckpointSegmentNames;

	[HideInInspector]
	public string[] upCheckpointSegmentNames;

	[HideInInspector]
	public string[] downCheckpointSegmentNames;

	[HideInInspector]
	public string[] rightEndSegmentNames;

	[HideInInspector]
	public string[] upEndSegmentNames;

	[HideInInspector]
	public string[] downEndSegmentNames;

	[HideInInspector]
	public string[] leftTurnSegmentNames;

	[HideInInspector]
	public string[] rightTurnSegmentNames;

	[HideInInspector]
	public string[] levelSegmentGroup1Names;

	[HideInInspector]
	public string[] levelSegmentGroup2Names;

	[HideInInspector]
	public string[] levelSegmentGroup3Names;

	[HideInInspector]
	public string[] levelSegmentGroup4Names;

	[HideInInspector]
	public string[] levelSegmentGroup5Names;

	[HideInInspector]
	public string[] levelSegmentGroup6Names;

	[HideInInspector]
	public string[] levelSegmentGroup7Names;

	[HideInInspector]
	public string[] levelSegmentGroup8Names;

	/// <summary>
	/// The last segmentsBeforeRepeat - 1 names picked are excluded from the next pick. With 3, two
	/// names stay in previousSegments after each trim.
	/// </summary>
	public int segmentsBeforeRepeat = 3;

	protected int spawnedSegmentCount;

	protected List<string> previousSegments = new List<string>();

	protected string currentLevelSegmentName;

	protected string nextLevelSegmentName;

	public float randomTurnPercentage = 50f;

	public int segmentsBetweenTurns = 3;

	/// <summary>
	/// Counted up by every spawn and reset to 0 after a turn; a turn is allowed only once it
	/// reaches segmentsBetweenTurns.
	/// </summary>
	protected int segmentsSinceTurn;

	/// <summary>
	/// Net turning since the last checkpoint or end segment. Each turn moves it by 90 one way, so
	/// it stays within -90..90.
	/// </summary>
	protected int checkpointTurnDegrees;

	public int weightBetweenCheckpoints = 10;

	public int botLevelIncreasePerCheckpoint = 10;

	/// <summary>
	/// A negative value means no limit; at the limit an end segment is spawned in place of a
	/// checkpoint.
	/// </summary>
	public int maxCheckpoints = -1;

	/// <summary>
	/// Sum of weights of the segments spawned since the last checkpoint; compared against
	/// weightBetweenCheckpoints.
	/// </summary>
	protected int checkpointWeight;

	protected int numCheckpointsSpawned;

	/// <summary>
	/// Once true, PlayerEnteredCameraVolume spawns nothing more.
	/// </summary>
	protected bool endSegmentSpawned;

	public float startingTime = 120f;

	public float checkpointBonusTimeStart = 30f;

	public float checkpointBonusTimeMin = 10f;

	public float checkpointBonusTimeDecay = 5f;

	protected float levelStartTime;

	/// <summary>
	/// Bonus given to the next checkpoint's timer; it starts at CheckpointBonusTimeStart and drops
	/// by the decay toward the minimum.
	/// </summary>
	protected float checkpointBonusTime;

	/// <summary>
	/// Shared by every random pick in this class, so the spawn order fixes the sequence of results.
	/// </summary>
	protected System.Random localRand;

	public int CheckpointBonusBotLevel
	{
		get
		{
			LevelDetails levelDetails = LevelDetails;
			// LevelDetails wins only with a positive value; zero or less falls back to the
			// serialized field.
			if (levelDetails != null && levelDetails.effectiveCheckpointBonusBotLevel > 0)
			{
				return levelDetails.effectiveCheckpointBonusBotLevel;
			}
			return botLevelIncreasePerCheckpoint;
		}
	}

	public int MaxCheckpoints
	{
		get
		{
			LevelDetails levelDetails = LevelDetails;
			// Unlike the bonus getters, any LevelDetails value is used here, including negative
			// ones meaning no limit.
			if (levelDetails != null)
			{
				return levelDetails.maxCheckpoints;
			}
			return maxCheckpoints;
		}
	}

	public float CheckpointBonusTimeStart
	{
		get
		{
			LevelDetails levelDetails = LevelDetails;
			if (levelDetails != null && (float)levelDetails.checkpointBonusTimeStart > 0f)
			{
				return levelDetails.checkpointBonusTimeStart;
			}
			return checkpointBonusTimeStart;
		}
	}

	public float CheckpointBonusTimeMin
	{
		get
		{
			LevelDetails levelDetails = LevelDetails;
			if (levelDetails != null && (float)levelDetails.checkpointBonusTimeMin > 0f)
			{
				return levelDetails.checkpointBonusTimeMin;
			}
			return checkpointBonusTimeMin;
		}
	}

	public float CheckpointBonusTimeDecay
	{
		get
		{
			LevelDetails levelDetails = LevelDetails;
			// A decay of zero from LevelDetails is accepted, which keeps the bonus time fixed at
			// its start value.
			if (levelDetails != null && levelDetails.checkpointBonusTimeDecay >= 0)
			{
				return levelDetails.checkpointBonusTimeDecay;
			}
			return checkpointBonusTimeDecay;
		}
	}

	public override int BotLevel
	{
		get
		{
			// Grows with each checkpoint spawned, for example base 5, bonus 10, two checkpoints
			// gives 25.
			return base.BotLevel + numCheckpointsSpawned * CheckpointBonusBotLevel;
		}
	}

	public override GameMode GameMode
	{
		get
		{
			return GameMode.ENDLESS_DASHER;
		}
	}

	public override float StartingTime
	{
		get
		{
			LevelDetails levelDetails = LevelDetails;
			if (levelDetails != null)
			{
				return levelDetails.startingTime;
			}
			return startingTime;
		}
	}

	public override void Init()
	{
		// Seeding and the bonus reset run only on the first Init, so a later Init keeps the random
		// sequence where it is.
		if (!initialized)
		{
			checkpointBonusTime = CheckpointBonusTimeStart;
			localRand = new System.Random(GetLevelSeed());
		}
		base.Init();
	}

	protected override void OnGameStateChanged(GameManager.GameState oldState, GameManager.GameState newState)
	{
		base.OnGameStateChanged(oldState, newState);
		// The clock starts only on the first countdown-to-running change; after a revive
		// ReviveCount is nonzero, so elapsed time keeps counting from the first start.
		if (newState == GameManager.GameState.RUNNING && oldState == GameManager.GameState.COUNTDOWN && GameManager.Instance.ReviveCount == 0)
		{
			levelStartTime = Time.time;
		}
	}

	protected override void SpawnInitialLevelSegments()
	{
		// No repeat window for the start list; the fallback right list is tracked in
		// previousSegments.
		if (startSegmentNames.Length > 0)
		{
			SpawnRandomLevelSegment(ref startSegmentNames, null, OnInitialSegmentSpawned);
		}
		else
		{
			SpawnRandomLevelSegment(ref rightLevelSegmentNames, previousSegments, OnInitialSegmentSpawned);
		}
	}

	protected override void OnInitialSegmentSpawned(LevelSegment segment, int index)
	{
		base.OnInitialSegmentSpawned(segment, index);
		checkpointWeight += segment.weight;
		// Keeps chaining through the first open door until two segments are loaded, then hands off
		// to the base completion step.
		if (loadedSegments.Count < 2)
		{
			SpawnRandomLevelSegment(segment, GetFirstOpenDoor(segment.doorways), previousSegments, OnInitialSegmentSpawned);
		}
		else
		{
			OnAllInitialLevelSegmentsSpawned();
		}
	}

	private void SpawnRandomLevelSegment(LevelSegment segment, int doorIndex, List<string> existingSegments, OnLevelSegmentSpawned callback)
	{
		// A negative door index falls back to the right-facing lists; the switch default does the
		// same for other directions.
		DoorDirection doorDirection = ((doorIndex >= 0) ? segment.doorways[doorIndex].doorDirection : DoorDirection.RIGHT);
		string[] segmentNames = null;
		switch (doorDirection)
		{
		case DoorDirection.RIGHT:
		default:
			segmentNames = rightLevelSegmentNames;
			break;
		case DoorDirection.UP:
			segmentNames = upLevelSegmentNames;
			break;
		case DoorDirection.DOWN:
			segmentNames = downLevelSegmentNames;
			break;
		}
		// An empty list for that direction spawns nothing, and no callback follows.
		if (segmentNames != null && segmentNames.Length > 0)
		{
			SpawnRandomLevelSegment(ref segmentNames, existingSegments, callback);
		}
	}

	private bool SpawnRandomCheckpointSegment(LevelSegment previousSegment, int doorIndex, OnLevelSegmentSpawned callback)
	{
		// Reaching the cap turns this call into an end-segment spawn.
		if (MaxCheckpoints >= 0 && numCheckpointsSpawned >= MaxCheckpoints)
		{
			return SpawnRandomEndSegment(previousSegment, doorIndex, callback);
		}
		DoorDirection doorDirection = ((doorIndex >= 0) ? previousSegment.doorways[doorIndex].doorDirection : DoorDirection.RIGHT);
		string[] checkpointSegmentNames = null;
		switch (doorDirection)
		{
		case DoorDirection.RIGHT:
		default:
			checkpointSegmentNames = rightCheckpointSegmentNames;
			break;
		case DoorDirection.UP:
			checkpointSegmentNames = upCheckpointSegmentNames;
			break;
		case DoorDirection.DOWN:
			checkpointSegmentNames = downCheckpointSegmentNames;
			break;
		}
		// A false return lets PlayerEnteredCameraVolume fall through to an ordinary or turn
		// segment.
		if (checkpointSegmentNames == null || checkpointSegmentNames.Length <= 0)
		{
			return false;
		}
		numCheckpointsSpawned++;
		// Starts a fresh stretch: new repeat window, zero weight and zero net turn.
		previousSegments = new List<string>();
		checkpointWeight = 0;
		checkpointTurnDegrees = 0;
		LootManager.Instance.AdvanceEndlessLevelBotLevel(CheckpointBonusBotLevel);
		SpawnRandomLevelSegment(ref checkpointSegmentNames, null, callback);
		return true;
	}

	private bool SpawnRandomEndSegment(LevelSegment previousSegment, int doorIndex, OnLevelSegmentSpawned callback)
	{
		// Set before the list check, so even when no end list exists no further segments are
		// spawned.
		endSegmentSpawned = true;
		DoorDirection doorDirection = ((doorIndex >= 0) ? previousSegment.doorways[doorIndex].doorDirection : DoorDirection.RIGHT);
		string[] endSegmentNames = null;
		switch (doorDirection)
		{
		case DoorDirection.RIGHT:
		default:
			endSegmentNames = rightEndSegmentNames;
			break;
		case DoorDirection.UP:
			endSegmentNames = upEndSegmentNames;
			break;
		case DoorDirection.DOWN:
			endSegmentNames = downEndSegmentNames;
			break;
		}
		if (endSegmentNames == null || endSegmentNames.Length <= 0)
		{
			return false;
		}
		previousSegments = new List<string>();
		checkpointWeight = 0;
		checkpointTurnDegrees = 0;
		SpawnRandomLevelSegment(ref endSegmentNames, null, callback);
		return true;
	}

	private void SpawnRandomLevelSegment(ref string[] segmentNames, List<string> existingSegments, OnLevelSegmentSpawned callback)
	{
		// The last loaded segment can restrict what may follow it through its after-groups.
		LevelSegment levelSegment = ((loadedSegments.Count > 0) ? loadedSegments[loadedSegments.Count - 1] : null);
		if (nextLevelSegmentName != null)
		{
			// A name deferred by GetLevelSegmentOverride is spawned next with no repeat check.
			// Because segmentNames is by ref, this also replaces the caller's array variable.
			segmentNames = new string[1] { nextLevelSegmentName };
			existingSegments = null;
			nextLevelSegmentName = null;
		}
		else if (levelSegment != null && levelSegment.levelSegmentAfterGroups != 0)
		{
			string[] levelSegmentNamesArrayForMask = GetLevelSegmentNamesArrayForMask(levelSegment.levelSegmentAfterGroups);
			if (levelSegmentNamesArrayForMask != null && levelSegmentNamesArrayForMask.Length > 0)
			{
				// The group list replaces the direction list only when it has entries; otherwise
				// the passed list is kept.
				segmentNames = levelSegmentNamesArrayForMask;
			}
		}
		string segmentName;
		// Draws again while the name is in the repeat window; with a null window the first draw is
		// taken.
		do
		{
			int index = localRand.Next(0, segmentNames.Length);
			segmentName = segmentNames[index];
		}
		while (existingSegments != null && existingSegments.Contains(segmentName));
		segmentName = GetMergedLevelSegmentName(segmentName);
		currentLevelSegmentName = segmentName;
		// The index passed is the running count, which the callback gets back as the segment's
		// index.
		levelSegmentFactory.SpawnLevelSegment(zoneName, segmentName, callback, spawnedSegmentCount++);
		segmentsSinceTurn++;
		if (existingSegments != null)
		{
			existingSegments.Add(segmentName);
			// Trims oldest first until fewer than segmentsBeforeRepeat remain, for example with 3
			// the list keeps its last two names.
			for (; existingSegments.Count > 0 && existingSegments.Count >= segmentsBeforeRepeat; existingSegments.RemoveAt(0))
			{
			}
		}
	}

	private string[] GetLevelSegmentNamesArrayForMask(LevelSegmentGroups mask)
	{
		List<string> segmentNames = new List<string>();
		// Walks single bits from 1 upward, doubling each time, and stops after testing the bit
		// equal to the constant below; bits set in the mask add their group's names.
		uint bit = 1u;
		while (true)
		{
			if (((uint)mask & bit) > 0)
			{
				// Bits outside Group1..Group8 map to null in GetLevelSegmentNamesForGroup.
				segmentNames.AddRange(GetLevelSegmentNamesForGroup((LevelSegmentGroups)bit));
			}
			if (bit == 134217728)
			{
				break;
			}
			bit <<= 1;
		}
		return segmentNames.ToArray();
	}

	private string[] GetLevelSegmentNamesForGroup(LevelSegmentGroups group)
	{
		switch (group)
		{
		case LevelSegmentGroups.Group1:
			return levelSegmentGroup1Names;
		case LevelSegmentGroups.Group2:
			return levelSegmentGroup2Names;
		case LevelSegmentGroups.Group3:
			return levelSegmentGroup3Names;
		case LevelSegmentGroups.Group4:
			return levelSegmentGroup4Names;
		case LevelSegmentGroups.Group5:
			return levelSegmentGroup5Names;
		case LevelSegmentGroups.Group6:
			return levelSegmentGroup6Names;
		case LevelSegmentGroups.Group7:
			return levelSegmentGroup7Names;
		case LevelSegmentGroups.Group8:
			return levelSegmentGroup8Names;
		default:
			return null;
		}
	}

	public override string GetLevelSegmentOverride(LevelSegment segment)
	{
		// When a segment needs a before-group and the last recorded name is not in that group, a
		// group segment is put in first.
		if (segment.levelSegmentBeforeGroups != 0 && previousSegments.Count > 0)
		{
			string[] levelSegmentNamesArrayForMask = GetLevelSegmentNamesArrayForMask(segment.levelSegmentBeforeGroups);
			if (!levelSegmentNamesArrayForMask.Contains(previousSegments[previousSegments.Count - 1]) && levelSegmentNamesArrayForMask.Length > 0)
			{
				// The segment being placed is deferred to the next spawn, and the group segment is
				// recorded so the check passes next time.
				nextLevelSegmentName = currentLevelSegmentName;
				string groupSegmentName = levelSegmentNamesArrayForMask[localRand.Next(0, levelSegmentNamesArrayForMask.Length)];
				previousSegments.Add(groupSegmentName);
				return groupSegmentName;
			}
		}
		return null;
	}

	protected override int RemoveLeadingSegments(int index)
	{
		int removedCount = base.RemoveLeadingSegments(index);
		// Keeps spawnedSegmentCount in step with loadedSegments after leading segments are
		// unloaded, so the player index test below compares like with like.
		spawnedSegmentCount -= removedCount;
		return removedCount;
	}

	protected override void PlayerEnteredCameraVolume(int index)
	{
		// Spawns one segment each time the player enters a volume within two of the newest
		// segment.
		if (!endSegmentSpawned && index + 2 >= spawnedSegmentCount)
		{
			LevelSegment levelSegment = loadedSegments[loadedSegments.Count - 1];
			if (checkpointWeight >= weightBetweenCheckpoints && SpawnRandomCheckpointSegment(levelSegment, GetFirstOpenDoor(levelSegment.doorways), OnLevelSegmentSpawned))
			{
				return;
			}
			int firstOpenDoor = GetFirstOpenDoor(levelSegment.doorways);
			// A turn needs a right-facing door, both turn lists filled, enough straight segments
			// and a pass of the percentage roll.
			if (levelSegment.doorways[firstOpenDoor].doorDirection == DoorDirection.RIGHT && leftTurnSegmentNames.Length > 0 && rightTurnSegmentNames.Length > 0 && segmentsSinceTurn >= segmentsBetweenTurns && localRand.NextDouble() * 100.0 < (double)randomTurnPercentage)
			{
				// At +90 it must turn left, at -90 right, and at 0 it picks either side by coin
				// toss; this keeps the net turn within one quarter.
				if (checkpointTurnDegrees == 90 || (checkpointTurnDegrees == 0 && localRand.NextDouble() < 0.5))
				{
					checkpointTurnDegrees -= 90;
					SpawnRandomLevelSegment(ref leftTurnSegmentNames, null, OnLevelSegmentSpawned);
				}
				else
				{
					checkpointTurnDegrees += 90;
					SpawnRandomLevelSegment(ref rightTurnSegmentNames, null, OnLevelSegmentSpawned);
				}
				segmentsSinceTurn = 0;
			}
			else
			{
				SpawnRandomLevelSegment(levelSegment, firstOpenDoor, previousSegments, OnLevelSegmentSpawned);
			}
		}
	}

	protected override void OnLevelSegmentSpawned(LevelSegment segment, int index)
	{
		base.OnLevelSegmentSpawned(segment, index);
		checkpointWeight += segment.weight;
		// Sets the bonus on the segment before the newest one, so a checkpoint gets its bonus once
		// something has spawned after it.
		if (loadedSegments.Count > 1)
		{
			LevelSegment levelSegment = loadedSegments[loadedSegments.Count - 2];
			Checkpoint checkpoint = levelSegment.GetCheckpoint();
			if (checkpoint != null)
			{
				checkpoint.missionTimerAdd = checkpointBonusTime;
				if (checkpointBonusTime > CheckpointBonusTimeMin)
				{
					// With start 30, decay 5 and min 10, checkpoints get 30, 25, 20, 15, 10, then
					// 10 from then on.
					checkpointBonusTime = Mathf.Max(checkpointBonusTime - CheckpointBonusTimeDecay, CheckpointBonusTimeMin);
				}
			}
		}
	}

	public override void GetLevelScoreTimeMetrics(out float timeValue, out float maxTimeValue, out float starRequirement)
	{
		// Elapsed time is rounded up; the maximum is at least the star requirement so the range
		// never falls below it.
		timeValue = Mathf.Ceil(GameManager.Instance.EndOfMissionTime - levelStartTime);
		maxTimeValue = Mathf.Max(StarTimeRequirement, timeValue);
		starRequirement = StarTimeRequirement;
	}

	public override float CalculateTimeBelowPar()
	{
		return GameManager.Instance.EndOfMissionTime - levelStartTime;
	}

	public override int CalculateCompletionScoreValue()
	{
		int designConstantInt = AccountManager.GetDesignConstantInt("ScoreCompletionValue", 2000);
		// Completion score is checkpoints reached times the design constant, for example 3 with
		// the default 2000 gives 6000.
		return Mathf.CeilToInt(GameManager.Instance.CheckPointsReached * designConstantInt);
	}

	public override int CalculateLevelScore()
	{
		return (int)Mathf.Ceil(CalculateCompletionScoreValue() + CalculateBotScoreValue() + CalculateTimeScoreValue() + GetLevelStarBonusValue());
	}

	public override bool GotBotKillStar()
	{
		return GameManager.Instance.BotsKilled >= StarBotKillPercent;
	}

	public static bool GotBotKillStar(LevelDetails level, ScoredLevelStatus levelStatus)
	{
		return levelStatus.botsKilled >= level.starBotKillPercent;
	}

	public override bool GotTimeStar()
	{
		float timeValue;
		float maxTimeValue;
		float starRequirement;
		GetLevelScoreTimeMetrics(out timeValue, out maxTimeValue, out starRequirement);
		// The time star here rewards lasting at least the requirement, not finishing under it.
		return timeValue >= starRequirement;
	}

	public static bool GotTimeStar(LevelDetails level, ScoredLevelStatus levelStatus)
	{
		// Rounds up the stored elapsed time the same way GetLevelScoreTimeMetrics does, so live
		// and saved checks agree.
		return Mathf.Ceil(levelStatus.timeRemainingOrElapsed) >= level.starTimeRequirement;
	}

	public override bool GotLevelCompletionStar()
	{
		return GameManager.Instance.CheckPointsReached >= 1;
	}

	public static bool GotLevelCompletionStar(LevelDetails level, ScoredLevelStatus levelStatus)
	{
		return levelStatus.checkpointCount >= 1;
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
		scoredLevelStatus.botSpawnCount = botSpawnCount;
		scoredLevelStatus.botScore = GameManager.Instance.BotScore;
		// Stores elapsed time since levelStartTime, not time left.
		scoredLevelStatus.timeRemainingOrElapsed = GameManager.Instance.EndOfMissionTime - levelStartTime;
		scoredLevelStatus.maxComboCount = Player.MaxComboCount;
		scoredLevelStatus.checkpointCount = GameManager.Instance.CheckPointsReached;
		scoredLevelStatus.noDamageBonus = GameManager.Instance.NoDamageThisRun;
		scoredLevelStatus.reviveCount = GameManager.Instance.ReviveCount;
		return scoredLevelStatus;
	}

	public override string GetLevelSegmentStringForHash()
	{
		// Joins every name list with no separator, so only the order and content of the names
		// affect the result.
		return string.Empty + string.Join(string.Empty, startSegmentNames) + string.Join(string.Empty, rightLevelSegmentNames) + string.Join(string.Empty, upLevelSegmentNames) + string.Join(string.Empty, downLevelSegmentNames) + string.Join(string.Empty, rightCheckpointSegmentNames) + string.Join(string.Empty, upCheckpointSegmentNames) + string.Join(string.Empty, downCheckpointSegmentNames) + string.Join(string.Empty, rightEndSegmentNames) + string.Join(string.Empty, upEndSegmentNames) + string.Join(string.Empty, downEndSegmentNames) + string.Join(string.Empty, leftTurnSegmentNames) + string.Join(string.Empty, rightTurnSegmentNames) + string.Join(string.Empty, levelSegmentGroup1Names) + string.Join(string.Empty, levelSegmentGroup2Names) + string.Join(string.Empty, levelSegmentGroup3Names) + string.Join(string.Empty, levelSegmentGroup4Names) + string.Join(string.Empty, levelSegmentGroup5Names) + string.Join(string.Empty, levelSegmentGroup6Names) + string.Join(string.Empty, levelSegmentGroup7Names) + string.Join(string.Empty, levelSegmentGroup8Names);
	}

	public override int GetLevelSeed()
	{
		DateTime serverDay = AccountManager.Instance.ServerDay;
		// Year, month and day are added into one number, so every call on the same server day
		// gives the same seed and the same layout.
		return serverDay.Year + AccountManager.Instance.ServerDay.Month + AccountManager.Instance.ServerDay.Day;
	}
}
