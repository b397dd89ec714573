/// <summary>
/// Option flags of a BufWeapon, stored in JSON as their int value.
/// </summary>
[System.Flags]
public enum BufWeaponOptions
{
	ProjectileSpawnAtTarget = 1 << 0,
}
