/*
 * Scene references used by the moth boss: nav points for its idle, charge, projectile, wind, beam,
 * fly-off, poison and wander targets, the two wind physics volumes it toggles, and the two
 * mini-moth factories it alternates between.
 */
using UnityEngine;

public class MechaMothSpawnMetaData : BotSpawnMetaData 
{
	public NavPoint idlePoint;
	
	public NavPoint chargePointUpperLeft;
	public NavPoint chargePointUpperRight;
	public NavPoint chargePointLowerLeft;
	public NavPoint chargePointLowerRight;
	
	public NavPoint[] projectilePoints;
	public NavPoint centerAimTarget;
	
	public NavPoint windPointUpperLeft;
	public NavPoint windPointUpperRight;
	public PhysicsVolume leftPhysicsVolume;
	public PhysicsVolume rightPhysicsVolume;
	
	public NavPoint beamPoint;
	
	public NavPoint flyOffPoint;
	
	public NavPoint poisonPointUpperLeft;
	public NavPoint poisonPointUpperRight;

	public BotFactory poisonMiniMothFactory;
		
	public BotFactory energizedMiniMothFactory;
	
	public NavPoint spawnWanderArea;
}
