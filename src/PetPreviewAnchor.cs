/*
 * Shows a 3D pet model under this transform for menu previews. The pet is either the selected
 * character's equipped pet, the challenge opponent's, or an override ID. LateUpdate compares the
 * wanted ID with the shown one and starts UpdatePetPreview, which serializes swaps, destroys the
 * old instance and places the loaded prefab. Static widget events drive spin and animation for the
 * matching pet and side. The parent camera is enabled only while a reference count of widgets
 * showing its render texture is above zero.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class PetPreviewAnchor : MonoBehaviour {

	public float spinSpeed = 2.0f;

	public bool opponentMode = false;

	/// <summary>
	/// -1 means no pet. It is set before loading, so a failed load still counts as shown for that
	/// ID.
	/// </summary>
	protected int petPreviewPetID = -1;
	protected PetController petPreviewInst = null;
	/// <summary>
	/// True while a prefab loads, so later UpdatePetPreview coroutines wait instead of swapping at
	/// the same time.
	/// </summary>
	protected bool updateInProgress = false;

	protected Quaternion defaultPetRot = Quaternion.identity;
	/// <summary>
	/// Degrees multiplied onto the pet's local Y rotation each LateUpdate; positive and negative
	/// values decay toward zero.
	/// </summary>
	protected float spinValue = 0f;
	protected JSONObject opponentInfo = null;
	/// <summary>
	/// While true, LateUpdate and update events leave the pet chosen by SetOverridePetID in place.
	/// </summary>
	protected bool overrideEnabled = false;

	protected Camera camera;
	/// <summary>
	/// Widget enables minus disables for this camera's target texture.
	/// </summary>
	protected int referenceCount = 0;

	/// <summary>
	/// Renderers switched off by CacheAndDisableAllRenderers, switched back on together by
	/// EnableAllCachedRenderers.
	/// </summary>
	protected List<Renderer> disabledRenderers = new List<Renderer>();

	private void Start()
	{
		AccountManager.Instance.AddAccountLoadedCallback(new OnAccount(OnAccountLoaded), true);
		MenuUIManager.OnUpdatePreviews += HandleOnUpdatePreviews;
		SimplePetPreviewWidget.OnAnimButton += HandleAnimButton;
		SimplePetPreviewWidget.OnSpinLeft += HandleSpinLeft;
		SimplePetPreviewWidget.OnSpinRight += HandleSpinRight;
		SimplePetPreviewWidget.OnSpinStop += HandleSpinStop;
		SimplePetPreviewWidget.OnSpinReset += HandleSpinReset;
		SimplePetPreviewWidget.OnSpin += HandleSpin;
		SimplePlayerPreviewWidget.OnWidgetEnable += UpdateReferences;
		VSMissionSummary.OnVictory += HandleVSVictory;

		// The camera is assigned only in UpdateReferences, so this applies only if a widget event
		// arrived before Start.
		if (camera != null)
		{
			camera.enabled = referenceCount > 0;
		}
	}

	protected void UpdateReferences(Texture refTexture, bool show)
	{
		if (camera == null)
		{
			camera = GetComponentInParent<Camera>();
		}

		// Events for other render textures are ignored, so each anchor counts only widgets showing
		// its own camera's output.
		if (refTexture == camera.targetTexture)
		{
			if (show)
			{
				// Enables on the first reference (0 to 1) and disables once the count drops back
				// to 0 or below.
				if (referenceCount <= 0)
				{
					camera.enabled = true;
				}

				referenceCount++;
			}
			else
			{
				referenceCount--;

				if (referenceCount <= 0)
				{
					camera.enabled = false;
				}
			}
		}
	}

	private void OnDestroy()
	{
		MenuUIManager.OnUpdatePreviews -= HandleOnUpdatePreviews;
		SimplePetPreviewWidget.OnAnimButton -= HandleAnimButton;
		SimplePetPreviewWidget.OnSpinLeft -= HandleSpinLeft;
		SimplePetPreviewWidget.OnSpinRight -= HandleSpinRight;
		SimplePetPreviewWidget.OnSpinStop -= HandleSpinStop;
		SimplePetPreviewWidget.OnSpinReset -= HandleSpinReset;
		SimplePetPreviewWidget.OnSpin -= HandleSpin;
		SimplePlayerPreviewWidget.OnWidgetEnable -= UpdateReferences;
		VSMissionSummary.OnVictory -= HandleVSVictory;

		if (AccountManager.Instance != null)
		{
			AccountManager.Instance.RemoveAccountLoadedCallback(new OnAccount(OnAccountLoaded));
		}
	}

	private void OnAccountLoaded()
	{
		// Loads only the player's own pet: skipped in opponent mode, under an override, or while a
		// GameManager exists.
		if (!opponentMode && !overrideEnabled && GameManager.Instance == null)
		{
			StartCoroutine(UpdatePetPreview(CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)EquipSlot.PET]));
		}
	}

	private void LateUpdate()
	{
		// Nothing updates, rotation included, until the account is loaded.
		if (AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
		{
			if (!overrideEnabled)
			{
				if (opponentMode)
				{
					UpdateOpponentPetPreview();
				}
				else
				{
					// When no load is running, UpdatePetPreview sets petPreviewPetID before its
					// first yield, so the next frame sees a match and starts no further coroutine.
					if (petPreviewPetID != CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)EquipSlot.PET])
					{
						StartCoroutine(UpdatePetPreview(CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)EquipSlot.PET]));
					}
				}
			}

			UpdateRotation();
		}
	}

	private void UpdateRotation()
	{
		if (petPreviewInst != null)
		{
			// Multiplied onto the current rotation, so spinValue acts as degrees per frame, not an
			// absolute angle.
			Quaternion spinQuaternion = Quaternion.Euler(0, spinValue, 0);
			petPreviewInst.gameObject.transform.localRotation = petPreviewInst.gameObject.transform.localRotation * spinQuaternion;
		}

		if (spinValue > 0)
		{
			// Decays by 3 per second of game time and clamps at zero; spin left with spinSpeed 2
			// and speed 1 gives 2, which stops after about 0.67 s.
			spinValue -= (Time.deltaTime * 3);
			if (spinValue < 0)
			{
				spinValue = 0;
			}
		}
		else if (spinValue < 0)
		{
			spinValue += (Time.deltaTime * 3);
			if (spinValue > 0)
			{
				spinValue = 0;
			}
		}
	}

	public void UpdateOpponentPetPreview()
	{
		int newPreviewID = GetOpponentPreviewPetID();

		if (newPreviewID != petPreviewPetID)
		{
			StartCoroutine(UpdatePetPreview(newPreviewID));
		}
	}

	public int GetOpponentPreviewPetID()
	{
		// Starts from the replay character and switches to the opponent's character only if the
		// "selectedChar" ID (default 0) exists both in the local character table and in the
		// opponent characters.
		CharacterJaltaria currentCharacter = AccountManager.Instance.ReplayCharacter;
		if (AccountManager.Instance.ChallengeOpponentData != null)
		{
			JSONObject opponentData = new JSONObject(AccountManager.Instance.ChallengeOpponentData);
			int opponentSelectedCharacter = JsonUtils.GetFieldIntFromJSON(opponentData, "selectedChar", 0);

			// Check for error cases in the returned selected character id
			if (CharacterManager.Instance.characters.ContainsKey(opponentSelectedCharacter) && 
				AccountManager.Instance.OpponentCharacters != null && 
				AccountManager.Instance.OpponentCharacters.ContainsKey(opponentSelectedCharacter)) 
			{
				currentCharacter = AccountManager.Instance.OpponentCharacters[opponentSelectedCharacter];
			}
		}
		if (currentCharacter != null)
		{
			return currentCharacter.EquippedIds[(int)EquipSlot.PET];
		}
		// -1 makes UpdatePetPreview remove the preview and show nothing.
		return -1;
	}

	protected bool IsThisPet(int petID, bool isOpponent)
	{
		// Events carry a pet ID and a side, so player and opponent anchors showing the same pet
		// respond separately.
		if (petID == petPreviewPetID && opponentMode == isOpponent)
		{
			return true;
		}

		return false;
	}

	public void HandleAnimButton(int petID, bool isOpponent, float speed)
	{
		if (IsThisPet(petID, isOpponent) && petPreviewInst != null && petPreviewInst.animController != null)
		{
			if (GameManager.Instance != null && GameManager.Instance.CurrentGameState == GameManager.GameState.MISSION_COMPLETE)
			{
				// If Player won mission, play Victory anim
				petPreviewInst.animController.Play("Victory");
			}
			else
			{
				// Outside mission complete, the idle clip depends on whether the menu is in store
				// mode.
				if (MenuUIManager.Instance.StoreMode)
				{
					petPreviewInst.animController.Play("Store Idle");
				}
				else
				{
					petPreviewInst.animController.Play("Versus Idle");
				}
			}
		}
	}

	public void HandleSpinLeft(int petID, bool isOpponent, float speed)
	{
		if (IsThisPet(petID, isOpponent) && petPreviewInst != null)
		{
			// Left gives positive spin and right negative, both scaled by spinSpeed and the event
			// speed; HandleSpin uses the speed unscaled.
			spinValue = (1f * spinSpeed) * speed;
		}
	}

	public void HandleSpinRight(int petID, bool isOpponent, float speed)
	{
		if (IsThisPet(petID, isOpponent) && petPreviewInst != null)
		{
			spinValue = (-1f * spinSpeed) * speed;
		}
	}

	public void HandleSpin(int petID, bool isOpponent, float speed)
	{
		if (IsThisPet(petID, isOpponent) && petPreviewInst != null)
		{
			spinValue = speed;
		}
	}

	public void HandleSpinStop(int petID, bool isOpponent, float speed)
	{
		if (IsThisPet(petID, isOpponent) && petPreviewInst != null)
		{
			spinValue = 0f;
		}
	}

	public void HandleSpinReset(int petID, bool isOpponent, float speed)
	{
		if (IsThisPet(petID, isOpponent) && petPreviewInst != null)
		{
			spinValue = 0f;
			// Reset stops the spin and restores the prefab's own menu rotation.
			petPreviewInst.transform.localRotation = Quaternion.Euler(petPreviewInst.meshMenuRotation);
		}
	}

	public void HandleVSVictory()
	{
		// Victory plays whatever the pet ID or side.
		if (petPreviewInst != null && petPreviewInst.animController != null)
		{
			petPreviewInst.animController.Play("Victory");
		}
	}

	public void HandleOnUpdatePreviews()
	{
		if (!overrideEnabled) {
			if (!opponentMode)
			{
				StartCoroutine(UpdatePetPreview(CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)EquipSlot.PET]));
			}
			else
			{
				UpdateOpponentPetPreview();
			}
		}
	}

	public void SetOverridePetID(int overridePetID)
	{
		// The flag is set before the coroutine starts, so LateUpdate does not switch back to the
		// equipped pet.
		overrideEnabled = true;
		StartCoroutine(UpdatePetPreview(overridePetID));
	}

	public void ClearOverridePetID()
	{
		if (overrideEnabled)
		{
			overrideEnabled = false;
			// Only when an override was active, brings back the normal or opponent pet.
			HandleOnUpdatePreviews();
		}
	}

	public IEnumerator UpdatePetPreview(int newPetPreviewID)
	{
		if (newPetPreviewID == petPreviewPetID)
		{
			yield break;
		}

		// Waits frame by frame while another load runs, then checks again, because that load may
		// have set the same ID.
		while (updateInProgress)
		{
			yield return new WaitForEndOfFrame();
		}

		if (newPetPreviewID == petPreviewPetID)
		{
			yield break;
		}

		if (petPreviewInst != null)
		{
			GameObject.Destroy(petPreviewInst.gameObject);
			petPreviewInst = null;
		}

		// The ID is assigned before loading, so other coroutines and LateUpdate see the new pet at
		// once.
		petPreviewPetID = newPetPreviewID;

		// A negative ID leaves the anchor empty after the old pet is removed.
		if (petPreviewPetID < 0)
		{
			yield break;
		}

		updateInProgress = true;

		LootItem item = LootItem.GetItemById(petPreviewPetID);

		if (item != null)
		{
			item.LoadResource();
			yield return StartCoroutine(item.WaitForResource());

			if (item.prefabObj != null)
			{
				PetController petPrefab = item.prefabObj.GetComponent<PetController>();

				if (petPrefab != null)
				{
					petPreviewInst = (PetController)Instantiate(petPrefab);
				}
			}
		}

		if (petPreviewInst != null)
		{
			// Disabling the controller stops its own per-frame callbacks from running on the
			// preview copy.
			petPreviewInst.enabled = false;
			petPreviewInst.transform.parent = transform;
			// Placed with the prefab's own menu offset, rotation and scale relative to this
			// anchor.
			petPreviewInst.transform.localPosition = petPreviewInst.meshMenuOffset;
			petPreviewInst.transform.localRotation = Quaternion.Euler(petPreviewInst.meshMenuRotation);
			petPreviewInst.transform.localScale = petPreviewInst.meshMenuScale;
		}

		updateInProgress = false;
	}

	/// <summary>
	/// With clear false, new renderers are added to the existing cache. Only renderers that are
	/// enabled are recorded, inactive children included, so re-enabling restores just those.
	/// </summary>
	private void CacheAndDisableAllRenderers(Transform trans, bool clear)
	{
		if (clear)
		{
			disabledRenderers.Clear();
		}

		if (trans != null)
		{
			Renderer[] renderers = trans.GetComponentsInChildren<Renderer>(true);
			
			foreach (Renderer renderer in renderers)
			{
				if (renderer.enabled)
				{
					renderer.enabled = false;
					disabledRenderers.Add(renderer);
				}
			}
		}
	}

	private void EnableAllCachedRenderers()
	{
		foreach (Renderer renderer in disabledRenderers)
		{
			renderer.enabled = true;
		}
		
		disabledRenderers.Clear();
	}

	public void CrossFadeAnimationState(string animState, float transitionTime, float delay = 0f)
	{
		if (petPreviewInst != null && petPreviewInst.animController != null)
		{
			// A positive delay defers the cross-fade through a coroutine, which checks the pet
			// again after the wait, since it may have been replaced or removed.
			if (delay > 0f)
			{
				StartCoroutine(DelayedCrossFade(animState, transitionTime, delay));
			}
			else
			{
				petPreviewInst.animController.CrossFade(animState, transitionTime);
			}
		}
	}

	protected IEnumerator DelayedCrossFade(string animState, float transitionTime, float delay)
	{
		yield return new WaitForSeconds(delay);

		if (petPreviewInst != null && petPreviewInst.animController != null)
		{
			petPreviewInst.animController.CrossFade(animState, transitionTime);
		}
	}
}
