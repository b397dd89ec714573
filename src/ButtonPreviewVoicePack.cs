using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class ButtonPreviewVoicePack : ButtonBase
{
	protected StatItemJaltaria item;
	public StatItemJaltaria Item
	{
		get { return item; }
		set
		{
			// Reassigning the same item does nothing, so a load already in progress is not
			// restarted.
			if (item != value)
			{
				// Only announcer voice pack items or null are accepted; any other item is ignored
				// and the old item is kept.
				if (value == null || EquipableJaltaria.GetEquipTypeForItemID(value.itemId) == EquipableType.ANNOUNCER_VOICE_PACK)
				{
					item = value;
					OnStatItemChanged();
				}
			}
		}
	}

	protected bool isLoadingSoundPack;
	protected SoundPackEquipable soundPackEquipable;

	//****************************************************************	
	protected void OnStatItemChanged()
	{
		// If we have a soundpack rigged up for the preview, remove it
		if (soundPackEquipable!=null)
		{
			soundPackEquipable.UnloadAsset();
			soundPackEquipable = null;
		}

		// If we're currently loading a soundpack, stop that
		if (isLoadingSoundPack)
		{
			// StopCoroutine by name only stops coroutines started with that same name, which is
			// why LoadSoundPack is always started by string.
			StopCoroutine("LoadSoundPack");
			isLoadingSoundPack = false;
		}

		// Coroutines can't start on an inactive object; OnEnable starts the load instead once it
		// is enabled.
		if (gameObject.activeInHierarchy && Item != null && Item.LootItem != null)
			StartCoroutine("LoadSoundPack");
	}

	//****************************************************************	
	protected override void OnEnable()
	{
		// A load cut short by deactivation no longer runs, so clear it and start it again.
		if (isLoadingSoundPack)
		{
			StopCoroutine("LoadSoundPack");
			isLoadingSoundPack = false;
		}

		// Starts the load that OnStatItemChanged skipped while the object was inactive.
		if (Item != null && Item.LootItem != null && !isLoadingSoundPack && soundPackEquipable == null)
		{
			StartCoroutine("LoadSoundPack");
		}
		base.OnEnable();
	}

	//****************************************************************	
	protected override void OnDestroy()
	{
		// Always stop and kill the preview sound
		SoundPackBase.StopPreviewSound();

		// Clean up the soundpack equipable if we have one
		if (soundPackEquipable!=null)
		{
			soundPackEquipable.UnloadAsset();
			soundPackEquipable = null;
		}

		isLoadingSoundPack = false;

		base.OnDestroy();
	}

	//****************************************************************	
	protected IEnumerator LoadSoundPack()
	{
		// Set before the first yield so OnStatItemChanged and OnEnable see that a load is running.
		isLoadingSoundPack = true;

		// Load the soundpack
		Item.LootItem.LoadResource();
		yield return StartCoroutine(Item.LootItem.WaitForResource());

		soundPackEquipable = Item.LootItem.prefabObj.GetComponent<SoundPackEquipable>();
		soundPackEquipable.LoadAsset();

		// Wait for it to complete loading its assets
		while (!soundPackEquipable.IsLoaded)
		{
			yield return null;
		}
	}

	//****************************************************************	
	protected IEnumerator PlayPreview()
	{
		// Wait for us to finish loading the soundpack stuff

		while (soundPackEquipable==null || !soundPackEquipable.IsLoaded || soundPackEquipable.SoundPackPrefab==null)
			yield return null;

		// Play a preview sound now
		soundPackEquipable.SoundPackPrefab.PlayPreviewSound();
	}

	//****************************************************************	
	protected override void DoActualClick(PointerEventData eventData)
	{
		// The preview runs in its own coroutine and waits until the pack and its prefab are
		// loaded, so a click during loading still plays once ready.
		base.DoActualClick(eventData);

		// Play the preview sound now
		StartCoroutine(PlayPreview());
	}
}
