/*
 * While the weapon is between CHARGE_UP and BLAST_OFF, it makes its NPC face right and aims four
 * beam parents diagonally around the owner's up axis. It shows the beam renderers only while in
 * FIRING.
 */
using UnityEngine;

public class MechaMothBeamWeapon : WeaponVolumeJALTARIA
{
	public Transform upperLeftBeamParent;
	public Transform upperRightBeamParent;
	public Transform lowerLeftBeamParent;
	public Transform lowerRightBeamParent;

	public Transform[] beamRenderers;

	protected override void Update()
	{
		base.Update();
		// This range check depends on the declaration order of WeaponState; every state declared
		// from CHARGE_UP through BLAST_OFF counts.
		if (CurrentState >= WeaponState.CHARGE_UP && CurrentState <= WeaponState.BLAST_OFF)
		{
			if (npcController != null && npcController.IsFacingRight == false)
			{
				npcController.FlipDirection();
			}

			if (upperLeftBeamParent != null)
			{
				// Pointing along the owner's up axis and tilting about its right axis by 45, -45,
				// 135 and -135 degrees spreads the four beams 90 degrees apart.
				upperLeftBeamParent.transform.rotation = Quaternion.LookRotation(owner.transform.up) * Quaternion.AngleAxis(45F,owner.transform.right);
			}
			if (upperRightBeamParent != null)
			{
				upperRightBeamParent.transform.rotation = Quaternion.LookRotation(owner.transform.up) * Quaternion.AngleAxis(-45F,owner.transform.right);
			}
			if (lowerLeftBeamParent != null)
			{
				lowerLeftBeamParent.transform.rotation = Quaternion.LookRotation(owner.transform.up) * Quaternion.AngleAxis(135F,owner.transform.right);
			}
			if (lowerRightBeamParent != null)
			{
				lowerRightBeamParent.transform.rotation = Quaternion.LookRotation(owner.transform.up) * Quaternion.AngleAxis(-135F,owner.transform.right);
			}
		}

		// Runs every frame in any state, so beam renderers are hidden whenever the weapon is not
		// FIRING.
		for (int beamIndex = 0; beamIndex < beamRenderers.Length; ++beamIndex)
		{
			if (beamRenderers[beamIndex] != null)
			{
				beamRenderers[beamIndex].gameObject.SetActive(CurrentState == WeaponState.FIRING);
			}
		}
	}
}
