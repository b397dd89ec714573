using UnityEngine;

public class MissileTurretSpawnMetaData : BotSpawnMetaData
{
	public NavPoint missileTargetNavPoint;
	
	// if the GameMode requires it, does OnBotSpawned fixups with specialized data
	public override void OnBotSpawned(NPCController bot, BotFactory factory)
	{
		base.OnBotSpawned(bot, factory);
		
		// Every projectile weapon anywhere under the spawned bot homes on this nav point.
		WeaponProjectileJaltaria[] projectiles = bot.GetComponentsInChildren<WeaponProjectileJaltaria>();
		
		foreach (WeaponProjectileJaltaria projectile in projectiles)
		{
			projectile.HomingTargetNavPoint = missileTargetNavPoint;
		}
	}
}
