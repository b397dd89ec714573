using UnityEngine;

/// <summary>
/// A moving solid that shoves characters out of its way. A character inside its trigger is
/// registered with its entity, which every frame moves by MoveOutOfPusher until it no longer
/// overlaps the pusher's collider.
/// </summary>
public class Pusher : MonoBehaviour
{
	protected Collider pushCollider;

	protected virtual void Awake()
	{
		// The solid collider, not a trigger, is the one characters are pushed out of.
		foreach (Collider col in GetComponentsInChildren<Collider>())
		{
			if (!col.isTrigger)
			{
				pushCollider = col;
				break;
			}
		}
	}

	/// <summary>
	/// The shortest move along one world axis that takes the controller's bounds out of the
	/// pusher's; zero when they do not overlap.
	/// </summary>
	public Vector3 MoveOutOfPusher(CharacterController controller)
	{
		if (controller == null || pushCollider == null || !pushCollider.enabled)
		{
			return Vector3.zero;
		}

		Bounds character = controller.bounds;
		Bounds solid = pushCollider.bounds;
		if (!character.Intersects(solid))
		{
			return Vector3.zero;
		}

		Vector3 offset = character.center - solid.center;
		Vector3 overlap = character.extents + solid.extents - new Vector3(Mathf.Abs(offset.x), Mathf.Abs(offset.y), Mathf.Abs(offset.z));

		Vector3 best;
		if (overlap.x <= overlap.y && overlap.x <= overlap.z)
		{
			best = new Vector3(offset.x >= 0 ? overlap.x : -overlap.x, 0, 0);
		}
		else if (overlap.y <= overlap.z)
		{
			best = new Vector3(0, offset.y >= 0 ? overlap.y : -overlap.y, 0);
		}
		else
		{
			best = new Vector3(0, 0, offset.z >= 0 ? overlap.z : -overlap.z);
		}

		return best;
	}

	protected virtual void OnTriggerEnter(Collider other)
	{
		EntityController entity = other.GetComponentInParent<EntityController>();
		if (entity != null)
		{
			entity.RegisterPusher(this);
		}
	}

	protected virtual void OnTriggerExit(Collider other)
	{
		EntityController entity = other.GetComponentInParent<EntityController>();
		if (entity != null)
		{
			entity.DeregisterPusher(this);
		}
	}
}
