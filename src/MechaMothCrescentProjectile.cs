/*
 * Projectile that starts each shot at initialScale and then grows evenly by sizeIncreaseSpeed per
 * second. For example, 1 and 1 give a scale of 3 after two seconds.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

public class MechaMothCrescentProjectile : Projectile2D 
{
	public float initialScale = 1.0f;
	public float sizeIncreaseSpeed = 1.0f;

	public override void Fire (WeaponProjectile weapon, float damageMod)
	{
		base.Fire(weapon, damageMod);
		transform.localScale = Vector3.one * initialScale;
	}

	protected override void Update ()
	{
		transform.localScale += sizeIncreaseSpeed * Vector3.one * Time.deltaTime; 
			
		base.Update();
	}
}
