using UnityEngine;

/// <summary>
/// Sits on a model that turns half round when its entity faces left, and turns this object back,
/// so that it keeps the orientation it has when facing right.
/// </summary>
public class CounterRotation : MonoBehaviour
{
	public void UpdateRotation(bool facingRight)
	{
		transform.localRotation = facingRight ? Quaternion.identity : Quaternion.AngleAxis(180.0f, Vector3.up);
	}
}
