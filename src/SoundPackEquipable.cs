/*
 * An equipable that loads its sound pack prefab asynchronously when equipped and releases it when
 * unequipped or destroyed. loadRequests counts LoadAsset calls against UnloadAsset calls. The
 * request is released only when that count drops to zero. When loading finishes, the prefab's
 * SoundPackBase is made active if the item is still in a slot.
 */
using UnityEngine;

public class SoundPackEquipable : EquipableJaltaria {
	public string assetBundle = string.Empty;
	public string prefabPath = string.Empty;

	protected AsyncAssetRequest loadingRequest;
	protected SoundPackBase soundPackPrefab;

	protected int loadRequests = 0;

	public bool IsLoaded {
		get {
			return (loadingRequest != null && loadingRequest.IsFinished && loadingRequest.asset != null);
		}
	}

	public SoundPackBase SoundPackPrefab { get { return soundPackPrefab; } }

	protected override void OnDestroy() {
		if(loadingRequest != null) {
			UnloadAsset();
		}

		base.OnDestroy();
	}

	public override void Equipped(int targetSlot) {
		base.Equipped(targetSlot);

		LoadAsset();
	}

	public override void Unequipped() {
		base.Unequipped();

		if(soundPackPrefab != null) {
			soundPackPrefab.SetAsActiveSoundPack(false);
			soundPackPrefab = null;
		}
		UnloadAsset();
	}

	public void LoadAsset() {
		loadRequests++;

		// Only the first request starts a load. Later calls only raise the count.
		if(loadingRequest == null) {
			loadingRequest = AsyncAssetRequest.LoadAsset<SoundPackBase>(
					assetBundle,
					"SoundPacks", 
					BundleType.SoundPack, 
					prefabPath,
					".prefab",
					this, 
					OnSoundPackLoaded 
				);
		}
	}

	public void UnloadAsset() {
		loadRequests--;

		// With two LoadAsset calls and one UnloadAsset, the count is 1 and the request is kept.
		if(loadingRequest != null && loadRequests <= 0) {
			AsyncAssetRequest.UnloadAsset(loadingRequest, this, OnSoundPackUnloaded);

			loadingRequest = null;
			soundPackPrefab = null;
		}
	}

	protected void OnSoundPackLoaded(AsyncAssetRequest request) {
		soundPackPrefab = null;
		if(request.asset is GameObject) {
			soundPackPrefab = (request.asset as GameObject).GetComponent<SoundPackBase>();
		}

		if(soundPackPrefab != null) {
			// currentSlot of -1 deactivates the pack instead of activating it.
			soundPackPrefab.SetAsActiveSoundPack(currentSlot != -1);
		}
	}

	protected void OnSoundPackUnloaded(AsyncAssetRequest request) {
		loadingRequest = null;
		soundPackPrefab = null;
	}
}
