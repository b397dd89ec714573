/*
 * Tracks which stat-bearing entities are inside a weapon volume, filtered by layer mask, and
 * raises enter and exit events as they come and go. Subclasses feed it through AddEntity and
 * RemoveEntity. HasTargets and GetTargets first prune entries whose collider is gone or inactive.
 * InitTargetList must run first: it sets the owner, seeds the set with it and subscribes to
 * character deaths.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class VolumeForWeaponBase : MonoBehaviour {
	
	public delegate void OnTargetEnter(StatBase stats, Collider collider, VolumeForWeaponBase volume);
	public delegate void OnTargetExit(StatBase stats, Collider collider, VolumeForWeaponBase volume);
	public event OnTargetEnter onTargetEnter;
	public event OnTargetExit onTargetExit;

	public LayerMask layerMask = -1;
	
	protected StatBase statOwner = null;
	protected EntityController entityOwner = null;
	protected HashSet<StatBase> collidingEntities = new HashSet<StatBase>();
	
	protected Dictionary<StatBase, Collider> statsToColliderDictionary = new Dictionary<StatBase, Collider>();
	
	protected bool isVolumeActive = false;
	
	public void Reset()
	{
		layerMask = -1;
	}

	public virtual void Start()
	{
		// A mask of 0 matches no layer, so AddEntity would reject every collider; -1 sets every
		// bit.
		if (layerMask == 0)
		{
			layerMask = -1;	// Everything
			Debug.LogWarning("Encountered Volume for Weapon \""+name+"\" with no layer mask set, forcing it to Everything.", gameObject);
		}
	}
	
	public virtual void SetVolumeActive(bool _active) {
		isVolumeActive = _active;
	}
	
	public virtual void InitTargetList(StatBase _owner) {
		
		statOwner = _owner;
		if (statOwner != null) {
			entityOwner = statOwner.GetComponent<EntityController>();
		}
		
		collidingEntities.Clear();
		if (statOwner) {
			collidingEntities.Add(statOwner);
		}
		
		// Removing before adding keeps repeated InitTargetList calls from registering the handler
		// twice on the static event.
		StatCharacter.OnStatCharacterDied -= OnStatCharacterDiedHandler;
		StatCharacter.OnStatCharacterDied += OnStatCharacterDiedHandler;
	}
	
	protected virtual void OnDestroy() {
		
		// Without this the static event keeps referencing the destroyed volume and still calls its
		// handler.
		StatCharacter.OnStatCharacterDied -= OnStatCharacterDiedHandler;
	}
	
	public virtual void ForceUpdateTargets() {
		// Need to be overrided, preferbaly from WeaponVolume, to update the targets as needed
	}
	
	public virtual bool HasTargets() {
		ValidateTargets();
		
		if (collidingEntities.Count > 0) {
			return true;
		}
			
		return false;
	}
	
	public virtual HashSet<StatBase> GetTargets() {
		ValidateTargets();
		
		return collidingEntities;
	}
	
	protected virtual void ValidateTargets() {
		collidingEntities.RemoveWhere(IsInvalid);
	}
	
	/// <summary>
	/// The owner is never pruned, so it stays in the set and counts toward HasTargets. Stale
	/// entries are also dropped from the dictionary here.
	/// </summary>
	bool IsInvalid(StatBase statBase) {
		
		if (statBase == statOwner) {
			return false;
		}
		
		// The colliding QUAD has no collider
		if (!statsToColliderDictionary.ContainsKey(statBase)) {
			return true;
		}
		
		// If collider have been destroyed though a call to Destroy() or DestroyImediatly(), if it gameobject is inactive...
		if (statsToColliderDictionary[statBase] == null || !statsToColliderDictionary[statBase].gameObject.activeInHierarchy) {
			// We delete it from the origina dictionary
			statsToColliderDictionary.Remove(statBase);
			return true;
		}
		
		return false;
	}
	
	protected virtual void AddEntity(StatBase stats, Collider collider) {
		// Layer 8 gives bit 256, which passes a mask of -1. HashSet.Add returns false for
		// duplicates, so enter fires once per entity.
		if (stats != null && stats != statOwner && (1 << collider.gameObject.layer & layerMask) != 0 && collidingEntities.Add(stats)) {
			statsToColliderDictionary[stats] = collider;
			NotifyTargetEnter(stats, collider);
		}
	}
	
	protected virtual void RemoveEntity(StatBase stats) {
		if (stats != null && stats != statOwner && collidingEntities.Remove(stats)) {
			// The collider is read before the entry is removed so the exit event still receives
			// it.
			NotifyTargetExit(stats, statsToColliderDictionary[stats]);
			statsToColliderDictionary.Remove(stats);
		}
	}
	
	protected void NotifyTargetEnter(StatBase stats, Collider collider) {
		if (onTargetEnter != null)
			onTargetEnter(stats, collider, this);
	}
	
	protected void NotifyTargetExit(StatBase stats, Collider collider) {
		if (onTargetExit != null)
			onTargetExit(stats, collider, this);
	}

	void OnStatCharacterDiedHandler(StatCharacter stats)
	{
		RemoveEntity(stats);
	}

}
