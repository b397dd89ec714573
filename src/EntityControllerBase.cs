/*
 * Base for entities that belong to a team. Init registers a GameManager spawn callback that adds
 * the entity to its team, and OnDestroy unregisters it. Update records the center and position
 * each frame, and the targeting notifications pass the source entity on to their delegates.
 */
using UnityEngine;

public class EntityControllerBase : SmartMonoBehaviour
{
	public Team team;
	public int targetPriority;

	protected Vector3 lastCenter = Vector3.zero;
	protected Vector3 lastPosition = Vector3.zero;

	public OnTargetChanged OnTargeted;
	public OnTargetChanged OnUntargeted;

	/// <summary>
	/// Defaults to true, so every entity starts out as a valid combat target.
	/// </summary>
	private bool validCombatTarget = true;

	public virtual int LayerMask
	{
		get
		{
			return 0;
		}
	}

	public virtual Vector3 Center
	{
		get { return transform.position; }
	}

	public Vector3 LastCenter { get { return lastCenter; } }

	public Vector3 LastPosition { get { return lastPosition; } }

	public bool IsValidCombatTarget {
		get {
			return validCombatTarget;
		}

		set {
			validCombatTarget = value;
		}
	}

	public virtual void Init()
	{
		GameManager.AddOnSpawnedCallback(OnGameManagerSpawned);
	}

	protected virtual void OnDestroy()
	{
		GameManager.RemoveOnSpawnedCallback(OnGameManagerSpawned);
	}

	protected void OnGameManagerSpawned()
	{
		GameManager.Instance.AddEntityToTeam(this, team);
	}

	public virtual void NotifyTargeted(EntityControllerBase sourceEntity)
	{
		if (OnTargeted != null)
		{
			OnTargeted(sourceEntity);
		}
	}

	public virtual void NotifyUntargeted(EntityControllerBase sourceEntity)
	{
		if (OnUntargeted != null)
		{
			OnUntargeted(sourceEntity);
		}
	}

	/// <summary>
	/// The derived Update calls this first, so these hold values from before that derived frame's
	/// work.
	/// </summary>
	protected virtual void Update()
	{
		lastCenter = Center;
		lastPosition = transform.position;
	}
}
