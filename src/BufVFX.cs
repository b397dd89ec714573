using UnityEngine;
using System.Collections;

//
// Spawns a visual fx from the specified prefab upon being applied, with a user-defined pool size and a bool 
// to specify if the VFX should be detached when the buf is removed.  Becomes a child of the owner when instantiated if childToOwner is set.
//
public class BufVFX : BufBase {
	/// <summary>
	/// State kept per application, so one BufVFX component can drive several owners at once, each
	/// with its own instance and manager.
	/// </summary>
	public class BufVFXState : BufBaseState {
		public GameObject statGO;
		public Component activator;
		public VfxManager fxManager;
		public Transform vfxInstanceToCleanUp;
	}

	public bool childToOwner = true;

	[HideInInspector]
	public Transform fxPrefab;
	[HideInInspector]
	public string fxPrefabPath;
	public int vfxPoolSize = 1;

	public bool detachOnRemove = false;

	// An optional override of where we should parent the vfx instance.
	public Transform fxParentOverride = null;

	/// <summary>
	/// Makes sure the shared pool is grown by vfxPoolSize at most once per component. OnDestroy
	/// shrinks it by the same amount.
	/// </summary>
	protected bool poolSizeAdjusted = false;

	public static string BufVfxPoolName { get { return "BufVfx"; } }
	public static PrefabSpawnPool BufVfxPool { get { return PrefabSpawnPool.GetSpawnPool(BufVfxPoolName); } }


	void Start() {
	}

	public override JSONObject ToJSON() {
		JSONObject bufJSON = base.ToJSON();

		bufJSON.AddField("vfxPoolSize", vfxPoolSize);
		bufJSON.AddField("childToOwner", childToOwner);
		bufJSON.AddField("detachOnRemove", detachOnRemove);

		// An empty or null path is left out, so FromJSON never replaces the prefab with nothing.
		if (fxPrefabPath != null && fxPrefabPath != string.Empty) {
			bufJSON.AddField("fxPrefab", fxPrefabPath);
		}

		return bufJSON;
	}

	public override void FromJSON(JSONObject bufJSON, bool fetchingStats = false) {
		base.FromJSON(bufJSON, fetchingStats);

		// The base has already read its fields. The rest is skipped so the settings on this
		// component are not overwritten.
		if (fetchingStats) {
			return; // We just need to make sure the bundles load in this case, we don't need to grab any of the bits.
		}

		for (int index = 0; index < bufJSON.list.Count; index++) {
			string key = bufJSON.keys[index];
			JSONObject value = bufJSON.list[index];
			if ("vfxPoolSize" == key) {
				vfxPoolSize = JsonUtils.ConvertToInteger(value, 0);
			} else if ("childToOwner" == key) {
				childToOwner = JsonUtils.ConvertToBool(value, false);
			} else if ("detachOnRemove" == key) {
				detachOnRemove = JsonUtils.ConvertToBool(value, false);
			} else if ("fxPrefab" == key && fxPrefab == null) {
				fxPrefabPath = JsonUtils.ConvertToString(value, null);

				if (fxPrefabPath != null && fxPrefabPath != string.Empty) {
					// Attempt to load the asset we need for this vfx, using the last piece of the path.
					int lastDirSlash = -1;
					// Only the file name after the last '/' or '\' is used to look up the bundle.
					// For example, "Fx/Buf/Glow" loads "Glow.prefab".
					for (int i = fxPrefabPath.Length - 1; i >= 0; --i) {
						if (fxPrefabPath[i] == '/' || fxPrefabPath[i] == '\\') {
							lastDirSlash = i;
							break;
						}
					}
					string bundlePath = fxPrefabPath;
					if (lastDirSlash >= 0) {
						bundlePath = bundlePath.Substring(lastDirSlash + 1);
					}
					bundlePath += ".prefab";
					GameObject loadedPrefab = BundleLoader.LoadAssetFromBundlesSync<GameObject>(bundlePath);
					// A failed load leaves fxPrefab null, and CreateVfx then logs an error instead
					// of spawning.
					fxPrefab = (loadedPrefab != null) ? loadedPrefab.transform : null;
				}
			}
		}
	}

	void CreateBufVfxPool() {
		if (fxPrefab != null && poolSizeAdjusted == false) {
			BufVfxPool.AdjustVfxManagerPoolSize(fxPrefab, vfxPoolSize, true);
			poolSizeAdjusted = true;
		}
	}

	public virtual Transform CreateVfx(BufVFXState state) {
		if (fxPrefab == null) {
			Debug.LogError("BufVFX Failed to spawn it's visual FX because fxPrefab was null.", gameObject);
			return null;
		}

		CreateBufVfxPool();

		// Spawned at the origin; the placement below decides where it ends up.
		Transform vfxTransform = BufVfxPool.Spawn(fxPrefab, default(Vector3), default(Quaternion));
		if (vfxTransform == null) {
			Debug.LogError("BufVFX Failed to spawn it's visual FX.", gameObject);
			return null;
		}

		vfxTransform.gameObject.SetActive(true);

		Transform buffPlayerParentT = state.statGO.transform;
		// The override wins over childToOwner and is also passed to StartFx as the parent.
		if (fxParentOverride != null) {
			// The parent has been overridden, so we should use it instead.
			buffPlayerParentT = fxParentOverride;
			vfxTransform.transform.parent = fxParentOverride;
			vfxTransform.transform.localPosition = Vector3.zero;
		} else if (childToOwner) {
			vfxTransform.transform.parent = state.statGO.transform;
			vfxTransform.transform.localPosition = Vector3.zero;
		} else {
			// Not parented, so the effect stays where the owner was at spawn and does not follow
			// it.
			vfxTransform.transform.position = state.statGO.transform.position;
		}

		// Make sure it is the last sibling so it draws last.
		vfxTransform.transform.SetAsLastSibling();

		float duration = 0;
		VfxManager vfxManager = vfxTransform.GetComponent<VfxManager>();
		if (vfxManager != null) {
			vfxManager.ControllingBuf = this;

			vfxManager.SetSpawnPool(BufVfxPool);

			vfxManager.StartFx(0, buffPlayerParentT, BufVfxPool);

			duration = vfxManager.GetDuration();			

			state.fxManager = vfxManager;
		}
		else {
			ParticleSystem vfxPS = vfxTransform.GetComponent<ParticleSystem>();
			if (vfxPS) {
				vfxPS.Stop();
				vfxPS.Play();
				duration = vfxPS.duration;
			}

			if (duration > 0) {
				// Runs on this component, so the despawn is lost if this object is disabled or
				// destroyed before the duration ends.
				StartCoroutine(Despawn(duration, vfxTransform));
			}
		}

		// If we have a duration then play will control the cleanup, so don't track this instance.
		if (duration <= 0 || (detachOnRemove && vfxManager != null)) {
			state.vfxInstanceToCleanUp = vfxTransform;
		}

		return vfxTransform;
	}

	void OnDestroy() {
		var pool = PrefabSpawnPool.GetSpawnPoolIfExists(BufVfxPoolName);
		if (fxPrefab != null && pool != null && poolSizeAdjusted) {
			pool.AdjustVfxManagerPoolSize(fxPrefab, -vfxPoolSize, false);
		}
	}

	//
	// State based methods
	//

	public override BufBaseState GetInitialState(StatBase stats, Component activator) {
		BufVFXState state = new BufVFXState();
		state.statGO = stats.gameObject;
		state.activator = activator;
		state.fxManager = null;
		state.vfxInstanceToCleanUp = null;

		return state;
	}

	public override void Apply(BufBaseState baseState, bool everApplied) {
		BufVFXState state = baseState as BufVFXState;

		// Only the first application spawns. Removing with final set clears any instance left from
		// an earlier application first.
		if (state != null && everApplied == false) {
			// Clear any previous instance before creating a new one.
			Remove(baseState, 1, true);

			CreateVfx(state);
		}
	}

	public override void ApplyInterval(BufBaseState baseState, float percentNow, float percentPrev) {
		// percentPrev == 0 is an edge case, it means we are coming up from restart or initial application. 
		if (percentPrev == 0) {
			// We do not need to worry about everApplied here, since we pass in false as deployed.
			Apply(baseState, false);
		}
	}

	public override void Remove(BufBaseState baseState, float percent, bool final) {
		BufVFXState state = baseState as BufVFXState;

		// Non-final removals keep the effect running; cleanup happens only on the final removal.
		if (state == null || final == false) {
			return;
		}

		if (state.vfxInstanceToCleanUp != null) {
			if (state.fxManager != null) {
				// Always clear controlling buf.
				state.fxManager.ControllingBuf = null;

				if (state.fxManager.IsDurationManageable()) {
					// Ok - let the effect itself decide when to despawn, then.
					// They should despawn themselves when they finish.
					state.fxManager.EndFx(detachOnRemove);
				}
				else {
					// If we have a detach on remove policy, then detach it.
					if (detachOnRemove) {
						state.fxManager.Detach();
					}
				}
			}
			else {
				ParticleSystem ps = state.vfxInstanceToCleanUp.GetComponent<ParticleSystem>();
				// Instances that loop or have no particle system are hidden at once. A one-shot
				// system stays active as it goes back to the pool.
				if (ps == null || ps.loop) {
					state.vfxInstanceToCleanUp.gameObject.SetActive(false);
				}

				
				RectTransform rt = state.vfxInstanceToCleanUp.GetComponent<RectTransform>();
				// UI effects are reparented with worldPositionStays false so their layout values
				// are kept.
				if (rt != null) {
					rt.SetParent(BufVfxPool.transform, false);
				}
				else {
					state.vfxInstanceToCleanUp.transform.parent = BufVfxPool.transform;
				}

				PrefabSpawnPool.DespawnFromPool(BufVfxPoolName, state.vfxInstanceToCleanUp);
			}
			state.vfxInstanceToCleanUp = null;
		}
	}
	
	static IEnumerator Despawn(float duration, Transform vfxInstance) {
		yield return new WaitForSeconds(duration);

		RectTransform rt = vfxInstance.GetComponent<RectTransform>();
		if (rt != null) {
			rt.SetParent(BufVfxPool.transform, false);
		}
		else {
			vfxInstance.transform.parent = BufVfxPool.transform;
		}
		
		PrefabSpawnPool.DespawnFromPool(BufVfxPoolName, vfxInstance);
	}
	
}
