/*
 * Spawn metadata for cannon bots. When the bot spawns it creates one base per distinct nav point
 * in baseNodes and records the point-to-base map, which the controller uses to find its start and
 * end bases. When the bot is removed, every spawned base explodes and both collections are
 * cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[ExecuteInEditMode]
public class CannonBotSpawnMetaData : BotSpawnMetaData 
{
	public Transform basePrefab;
	
	public CannonBotBaseNodes[] baseNodes;
	
	protected List<CannonBotBaseController> spawnedBases = new List<CannonBotBaseController>();
	protected Dictionary<NavPoint, CannonBotBaseController> navPointToBaseDict = new Dictionary<NavPoint, CannonBotBaseController>();
	
	public override void OnBotSpawned(NPCController bot, BotFactory factory)
	{
		base.OnBotSpawned (bot, factory);
		
		// Example: pairs (A,B) and (B,C) produce three bases, because B is spawned once.
		for(int x = 0; x < baseNodes.Length; x++)
		{
			SpawnBase(baseNodes[x].start, factory);
			SpawnBase(baseNodes[x].end, factory);
		}
	}
	
	public override void OnBotRemoved(NPCController bot, BotFactory factory)
	{
		base.OnBotRemoved (bot, factory);
		
		for(int x = 0; x < spawnedBases.Count; x++)
		{
			spawnedBases[x].Explode();
		}
		
		spawnedBases.Clear();
		navPointToBaseDict.Clear();
	}
	
	protected void SpawnBase(NavPoint point, BotFactory factory)
	{
		// Null points and points that already have a base are skipped.
		if(point != null && navPointToBaseDict.ContainsKey(point) == false)
		{
			// Picks a target first, so the TargetPosition and TargetRotation read next are
			// current.
			point.AcquireNewTargetPosition();
			
			Transform spawn = factory.SpawnPool.Spawn(basePrefab, point.TargetPosition, point.TargetRotation);
			// The base is parented to the factory's parent, not to the factory itself.
			spawn.parent = factory.transform.parent;
			
			navPointToBaseDict[point] = spawn.GetComponent<CannonBotBaseController>();
			spawnedBases.Add(navPointToBaseDict[point]);
			
			Spawnable spawnable = spawn.GetComponent<Spawnable>();
			if(spawnable != null)
			{
				spawnable.Factory = factory;
			}
		}
	}
	
	public CannonBotBaseController GetBaseAtNavPoint(NavPoint point)
	{
		if(point != null && navPointToBaseDict.ContainsKey(point) == true)
		{
			return navPointToBaseDict[point].GetComponent<CannonBotBaseController>();
		}
		
		return null;
	}
}
