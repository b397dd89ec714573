using UnityEngine;

/// <summary>
/// Projectile weapon of this game's bots. Spawn metadata points its homing at a nav point through
/// the inherited HomingTargetNavPoint.
/// </summary>
public class WeaponProjectileJaltaria : WeaponProjectile
{
}
