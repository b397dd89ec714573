using UnityEngine;

/// <summary>
/// A pet: an equipable that, in play, follows its owner (the player) and runs its abilities. In
/// the menus it is only shown, placed by the meshMenu values.
/// </summary>
public class PetController : MonoBehaviour
{
	public Animator animController;

	public Vector3 meshMenuOffset = Vector3.zero;
	public Vector3 meshMenuRotation = Vector3.zero;
	public Vector3 meshMenuScale = Vector3.one;

	/// <summary>
	/// Where the pet stays in play, in screen units from the owner's center: x behind the owner,
	/// y above it.
	/// </summary>
	public Vector2 followOffset = new Vector2(1.0f, 1.0f);
	public float followSpeed = 5.0f;

	protected PetAbility[] abilities = new PetAbility[0];
	protected bool attached;
	protected int lastDirectedMoveFrame = -1;

	public PlayerController Owner { get; protected set; }

	public PetAbility[] Abilities
	{
		get
		{
			return abilities;
		}
	}

	public Vector3 Center
	{
		get
		{
			return transform.position;
		}
	}

	protected Vector3 FollowPosition
	{
		get
		{
			Vector2 offset = new Vector2(Owner.IsFacingRight ? -followOffset.x : followOffset.x, followOffset.y);
			return Owner.Center + Owner.GetWorldMove(offset, 1.0f);
		}
	}

	/// <summary>
	/// With attachToOwner (in play) the pet joins the player and its abilities are set up;
	/// without (menu preview) it is only shown.
	/// </summary>
	public void InitWithAttachment(bool attachToOwner)
	{
		abilities = GetComponentsInChildren<PetAbility>(true);
		attached = attachToOwner;
		Owner = (attached && GameManager.Instance != null) ? GameManager.Instance.Player : null;

		if (Owner == null)
		{
			return;
		}

		transform.position = FollowPosition;
		// The owner may still be waiting for its spawn point: the pet joins it there.
		Owner.onSpawn -= OnOwnerSpawn;
		Owner.onSpawn += OnOwnerSpawn;

		foreach (PetAbility ability in abilities)
		{
			ability.Pet = this;
			ability.Init();
		}
	}

	/// <summary>
	/// One frame's move toward point at speed, turned along faceAxis toward it (a zero axis keeps
	/// the rotation). True once within arriveDistance. While an ability moves the pet this way it
	/// stops following the owner.
	/// </summary>
	public bool MoveTowardsPoint(Vector3 point, float speed, Vector3 faceAxis, float arriveDistance)
	{
		lastDirectedMoveFrame = Time.frameCount;

		Vector3 toPoint = point - transform.position;
		if (faceAxis.sqrMagnitude > 0 && toPoint.sqrMagnitude > 0)
		{
			transform.rotation = Quaternion.LookRotation(Vector3.Dot(toPoint, faceAxis) >= 0 ? faceAxis : -faceAxis);
		}

		transform.position = Vector3.MoveTowards(transform.position, point, speed * Time.deltaTime);

		return (point - transform.position).sqrMagnitude <= arriveDistance * arriveDistance;
	}

	protected void OnOwnerSpawn(bool initial)
	{
		transform.position = FollowPosition;
	}

	protected virtual void OnDestroy()
	{
		if (Owner != null)
		{
			Owner.onSpawn -= OnOwnerSpawn;
		}
	}

	public bool IsAnimatorInState(string stateName)
	{
		if (animController == null)
		{
			return false;
		}

		int current = animController.GetCurrentAnimatorStateInfo(0).fullPathHash;
		return current == Animator.StringToHash(stateName) || current == Animator.StringToHash("Base Layer." + stateName);
	}

	protected virtual void Update()
	{
		// Follows the owner unless an ability moved the pet this frame or the last.
		if (!attached || Owner == null || Time.frameCount - lastDirectedMoveFrame <= 1)
		{
			return;
		}

		transform.position = Vector3.MoveTowards(transform.position, FollowPosition, followSpeed * Time.deltaTime);
	}
}
