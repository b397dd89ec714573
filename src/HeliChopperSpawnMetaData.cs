/*
 * Per-spawn nav points for the chopper boss; HeliChopperController reads the missile barrage
 * target and the two sweep-laser point paths from it.
 */
using System;

[Serializable]
public class HeliChopperSpawnMetaData : BotSpawnMetaData
{
	public NavPoint idlePoint;
	public NavPoint wanderArea;
	public NavPoint missileBarrageNavPoint;
	public NavPoint chargePointLeft;
	public NavPoint chargePointRight;
	public NavPoint[] leftSweepLaserPoints;
	public NavPoint[] rightSweepLaserPoints;
	public NavPoint[] foregroundMissilePoints;
}
