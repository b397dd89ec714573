/*
 * Spawns and tracks the launch and catch bases for a drill bot. When the bot spawns, each start
 * and end NavPoint in baseNodes gets a base from the factory's pool. The base is recorded in a
 * dictionary keyed by NavPoint, so DrillBotController can find the base for its current node set.
 * When the bot is removed, every recorded base is exploded and both collections are cleared.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of start and end nodes for the DrillBot.
/// </summary>
[System.Serializable]
public class DrillBotBaseNodes
{
    public NavPoint start;
    public NavPoint end;
}

[ExecuteInEditMode]
public class DrillBotSpawnMetaData : BotSpawnMetaData
{
    public DrillBotBaseController startBasePrefab;
    public DrillBotBaseController endBasePrefab;
    public DrillBotBaseNodes[] baseNodes;

    protected List<DrillBotBaseController> spawnedBases = new List<DrillBotBaseController>();
    /// <summary>
    /// A NavPoint shared by several node sets maps to a single base, because SpawnBase skips points
    /// already present.
    /// </summary>
    protected Dictionary<NavPoint, DrillBotBaseController> navPointToBaseDict = new Dictionary<NavPoint, DrillBotBaseController>();

    public override void OnBotSpawned(NPCController bot, BotFactory factory)
    {
        base.OnBotSpawned(bot, factory);

        // First, spawn all the bases.
        for(int i = 0; i < baseNodes.Length; i++)
        {
            SpawnBase(baseNodes[i].start, factory, startBasePrefab);
            SpawnBase(baseNodes[i].end, factory, endBasePrefab);
        }
    }

    public override void OnBotRemoved(NPCController bot, BotFactory factory)
    {
        base.OnBotRemoved(bot, factory);

        // Now handle all the bases.
        for (int i = 0; i < spawnedBases.Count; i++)
        {
            spawnedBases[i].Explode();
        }

        // Clearing both collections lets the next OnBotSpawned spawn a fresh set instead of
        // skipping points left in the dictionary.
        spawnedBases.Clear();
        navPointToBaseDict.Clear();
    }

    /// <summary>
    /// If the base doesn't exist, then spawn it.
    /// </summary>
    /// <param name="point"></param>
    protected void SpawnBase(NavPoint point, BotFactory factory, DrillBotBaseController basePrefab)
    {
        if (point == null)
        {
            return;
        }

        if (!navPointToBaseDict.ContainsKey(point))
        {
            // The target is refreshed first so that TargetPosition and TargetRotation give the
            // spawn pose.
            point.AcquireNewTargetPosition();
            Transform spawnedBase = factory.SpawnPool.Spawn(basePrefab.transform, point.TargetPosition, point.TargetRotation);
            spawnedBase.parent = factory.transform.parent;

            navPointToBaseDict[point] = spawnedBase.GetComponent<DrillBotBaseController>();
            spawnedBases.Add(navPointToBaseDict[point]);

            Spawnable baseCmp = spawnedBase.GetComponent<Spawnable>();
            if(baseCmp != null)
            {
                baseCmp.Factory = factory;
            }
        }
    }

    public DrillBotBaseController GetBaseAtNavPoint(NavPoint point)
    {
        if (point != null && navPointToBaseDict.ContainsKey(point))
        {
            // A null or unknown point falls through to null, and DrillBotController then falls
            // back to its own transform.
            return navPointToBaseDict[point].GetComponent<DrillBotBaseController>();
        }

        return null;
    }
}
