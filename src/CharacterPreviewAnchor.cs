/*
 * Shows a 3D preview of a character in a menu scene: either the player's selected character or,
 * with opponentMode set, the replay or challenge opponent. LateUpdate watches for a change of
 * character, tier or weapon, caches the new values and starts UpdatePreview, which runs one mesh
 * rebuild at a time through UpdateCharacterMesh and CheckUpdateWeaponMesh. New meshes are spawned
 * far away with their renderers hidden, parented under this anchor, given weapons and an animator
 * controller, and shown only then, when the old meshes are destroyed. Static widget events spin,
 * reset or animate the preview and count how many widgets use the parent camera's render texture.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharacterPreviewAnchor : MonoBehaviour
{
	/// <summary>
	/// When true the anchor previews the opponent from GetOpponentPreviewCharacter instead of the
	/// selected character, and IsThisCharacter matches only the exact instance.
	/// </summary>
	public bool opponentMode = false;

	protected Animator characterMesh = null;
	protected Renderer weaponMesh = null;
	protected Renderer weaponOffHandMesh = null;

	protected int displayedTier = -1;

	/// <summary>
	/// Weapon id currently attached to characterMesh; -1 means none and makes CheckUpdateWeaponMesh
	/// rebuild the weapons.
	/// </summary>
	protected int displayedWeaponId = -1;

	/// <summary>
	/// Character last chosen for preview; LateUpdate compares it, together with the cached tier and
	/// weapon id, against the current state to detect changes.
	/// </summary>
	protected CharacterJaltaria charPreview;

	/// <summary>
	/// Guards UpdatePreview so that only one mesh rebuild runs at a time.
	/// </summary>
	protected bool updateInProgress = false;

	// Set while the previewed opponent came from the challenge data rather than ReplayCharacter;
	// LateUpdate then keeps it until that character is gone (a new opponent's data replaces it).
	protected bool challengePreviewShown = false;
	
	/// <summary>
	/// Cached weapon id and tier are read by the rebuild rather than taken from the character
	/// passed in, so they must be set before UpdatePreview starts.
	/// </summary>
	protected int charPreviewWeaponID = -1;

	protected int charPreviewTier = -1;
	
	/// <summary>
	/// Degrees added to the mesh's yaw each frame by UpdateRotation: positive from HandleSpinLeft,
	/// negative from HandleSpinRight, and decaying toward zero.
	/// </summary>
	protected float spinValue;
	public float spinSpeed = 2.0f;

	protected Quaternion defaultCharacterRot = Quaternion.identity;
	
	// opponent specific
	protected JSONObject opponentInfo;

	protected Camera camera;
	/// <summary>
	/// Number of visible widgets that show this camera's target texture; the camera renders only
	/// while this is above zero.
	/// </summary>
	protected int referenceCount = 0;

	/// <summary>
	/// Renderers hidden while new meshes are assembled; EnableAllCachedRenderers turns them back on
	/// together.
	/// </summary>
	protected List<Renderer> disabledRenderers = new List<Renderer>();
	
	
	// Use this for initialization
	void Start () 
	{
		// reset preview when the account is loaded,
		// to make sure the characters are initialized properly.
		AccountManager.Instance.AddAccountLoadedCallback(OnAccountLoaded, true);
		
		MenuUIManager.OnUpdatePreviews += HandleOnUpdatePreviews;
		
		SimplePlayerPreviewWidget.OnAnimButton += HandleAnimButton;
		SimplePlayerPreviewWidget.OnSpinLeft += HandleSpinLeft;
		SimplePlayerPreviewWidget.OnSpinRight += HandleSpinRight;
		SimplePlayerPreviewWidget.OnSpinStop += HandleSpinStop;
		SimplePlayerPreviewWidget.OnSpinReset += HandleSpinReset;
		SimplePlayerPreviewWidget.OnSpin += HandleSpin;
		SimplePlayerPreviewWidget.OnWidgetEnable += UpdateReferences;

		VSMissionSummary.OnVictory += HandleVSVictory;

		// This only applies if the camera was already found; otherwise the first UpdateReferences
		// call looks it up and sets its state.
		if (camera != null)
		{
			camera.enabled = referenceCount > 0;
		}
	}

	// Update camera usage
	protected void UpdateReferences(Texture refTexture, bool show)
	{
		// The camera is looked up lazily on the parent hierarchy the first time a widget reports
		// in.
		if (camera == null)
		{
			camera = GetComponentInParent<Camera>();
		}

		// Widgets showing some other texture are ignored. Example: two widgets show, so the count
		// is 2; one hides, the count drops to 1 and the camera stays on; the second hides, the
		// count reaches 0 and the camera turns off.
		if (refTexture == camera.targetTexture)
		{
			if (show)
			{
				if (referenceCount <= 0)
				{
					camera.enabled = true;
				}
				++referenceCount;
			}
			else
			{
				--referenceCount;
				if (referenceCount <= 0)
				{
					camera.enabled = false;
				}
			}
		}
	}

	void OnDestroy()
	{
		MenuUIManager.OnUpdatePreviews -= HandleOnUpdatePreviews;
		
		SimplePlayerPreviewWidget.OnAnimButton -= HandleAnimButton;
		SimplePlayerPreviewWidget.OnSpinLeft -= HandleSpinLeft;
		SimplePlayerPreviewWidget.OnSpinRight -= HandleSpinRight;
		SimplePlayerPreviewWidget.OnSpinStop -= HandleSpinStop;
		SimplePlayerPreviewWidget.OnSpinReset -= HandleSpinReset;
		SimplePlayerPreviewWidget.OnSpin -= HandleSpin;
		SimplePlayerPreviewWidget.OnWidgetEnable -= UpdateReferences;
		
		VSMissionSummary.OnVictory -= HandleVSVictory;

		// The account manager is checked first because it may already be gone during teardown.
		if (AccountManager.Instance != null)
		{
			AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountLoaded);
		}
	}
	
	private void OnAccountLoaded()
	{
		// check opponentMode as well b/c this thing often is destroyed at the end of a mission and account will reload
		// and as result possibly set correct data back to the actual account char after the opponent mode data
		if (!opponentMode && (GameManager.Instance == null) )
		{
			// This runs only outside a mission and not in opponent mode. The cache is filled
			// before the coroutine starts, so LateUpdate sees no change and does not start a
			// second rebuild.
			charPreview = CharacterManager.Instance.SelectedCharacter;
			charPreviewTier = CharacterManager.Instance.SelectedCharacter.SelectedTier;
			// The id in the WEAPON slot is what this class caches and compares as the weapon id.
			charPreviewWeaponID = CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)EquipSlot.WEAPON];
			
			StartCoroutine(UpdatePreview(CharacterManager.Instance.SelectedCharacter));
		}
	}

	// Every frame
	void LateUpdate()
	{
		if (AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
		{
			if (!opponentMode)
			{
				// Any difference in character, tier or weapon id triggers a rebuild. The cache is
				// updated at once so that the next frame does not start another one.
				if (charPreview != CharacterManager.Instance.SelectedCharacter ||
				    charPreviewTier != CharacterManager.Instance.SelectedCharacter.SelectedTier ||
				    charPreviewWeaponID != CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)EquipSlot.WEAPON])
				{
					charPreview = CharacterManager.Instance.SelectedCharacter;
					charPreviewTier = CharacterManager.Instance.SelectedCharacter.SelectedTier;
					charPreviewWeaponID = CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)EquipSlot.WEAPON];
					
					StartCoroutine(UpdatePreview(charPreview));
				}
			}
			else
			{
				// GetOpponentPreviewCharacter returns ReplayCharacter unless nothing is previewed
				// yet, so this mostly follows changes of the replay character.
				if ((!challengePreviewShown || charPreview == null) && charPreview != GetOpponentPreviewCharacter())
				{
                    UpdateOpponentPreview();
				}
			}
			// Rotation runs on every loaded frame in both modes, even while a rebuild is pending.
			UpdateRotation();
		}
	}

	private void UpdateRotation()
	{
		if (characterMesh != null)
		{
			// Example: with spinValue 4 the mesh turns 4 degrees this frame; at 60 frames per
			// second spinValue loses 0.05 per frame and reaches zero after about 1.3 seconds.
			Quaternion newRotation = Quaternion.Euler(0, spinValue, 0);
            characterMesh.gameObject.transform.localRotation *= newRotation;
		}
		if(spinValue>0)
		{
			spinValue-=(Time.deltaTime*3);

			// The value is clamped at zero so the decay never reverses the direction of spin.
			if(spinValue<0)
				spinValue=0;
		}
		else if(spinValue<0)
		{
			spinValue+=(Time.deltaTime*3);
			
			if(spinValue>0)
				spinValue=0;
		}
	}

	public void UpdateOpponentPreview()
	{
		charPreview = GetOpponentPreviewCharacter();
		// This is true only when the opponent came from OpponentCharacters rather than
		// ReplayCharacter, which makes LateUpdate keep it.
		challengePreviewShown = charPreview != null && charPreview != AccountManager.Instance.ReplayCharacter;
		if (charPreview != null)
		{
			charPreviewTier = charPreview.SelectedTier;
			charPreviewWeaponID = charPreview.EquippedIds[(int)EquipSlot.WEAPON];
			
			StartCoroutine(UpdatePreview(charPreview));
		}
	}

	public CharacterJaltaria GetOpponentPreviewCharacter()
	{
		// ReplayCharacter is the default; the challenge data is consulted only when no character
		// is previewed yet.
		CharacterJaltaria c = AccountManager.Instance.ReplayCharacter;

		if(charPreview == null)
		{
			JSONObject o = null;
			if (AccountManager.Instance.ChallengeOpponentData != null)
			{
				o = new JSONObject(AccountManager.Instance.ChallengeOpponentData, false);
				// A missing selectedChar field reads as 0. The id must exist both in the local
				// character table and among the opponent's characters, or the replay character is
				// returned.
				int id = JsonUtils.GetFieldIntFromJSON(o, "selectedChar", 0);
				if (CharacterManager.Instance.characters.ContainsKey(id) &&
				    AccountManager.Instance.OpponentCharacters != null &&
				    AccountManager.Instance.OpponentCharacters.ContainsKey(id))
				{
					c = AccountManager.Instance.OpponentCharacters[id];
				}
			}
		}

		return c;
	}

	protected bool IsThisCharacter(CharacterJaltaria character)
	{
		// This is an identity match; outside opponent mode another instance with the same meta id
		// also counts, so widget events for that character still reach this preview.
		if (character == charPreview)
		{
			return true;
		}
		else if (!opponentMode && character.Meta.id == charPreview.Meta.id)
		{
			return true;
		}
		return false;
	}

	public void HandleAnimButton(CharacterJaltaria character, float speed)
	{
		if (IsThisCharacter(character) && characterMesh != null)
		{
			// The animation is picked by context: Victory on the mission loot screen, Store Idle
			// in store mode, and Versus Idle otherwise.
			if (GameManager.Instance != null &&
				GameManager.Instance.CurrentGameState == GameManager.GameState.MISSION_COMPLETE) // we are the mission loot UI now
			{
				characterMesh.Play("Victory");
			}
			else if (MenuUIManager.Instance.StoreMode) // "new" store mode
			{
				characterMesh.Play("Store Idle");
			}
			else
			{
				characterMesh.Play("Versus Idle");
			}
		}
	}

	public void HandleSpinLeft(CharacterJaltaria character, float speed)
	{
		if (IsThisCharacter(character) && characterMesh != null)
		{
			// This gives a positive spin scaled by spinSpeed; for example, speed 1.5 with
			// spinSpeed 2 gives 3 degrees per frame, which then decays in UpdateRotation.
			spinValue = ( 1.0f * spinSpeed * speed );
		}
	}
	public void HandleSpinRight(CharacterJaltaria character, float speed)
	{
		if (IsThisCharacter(character) && characterMesh != null)
		{
			// Same as HandleSpinLeft with the sign flipped.
			spinValue = ( -1.0f * spinSpeed * speed );
		}
	}

	public void HandleSpin(CharacterJaltaria character, float speed) {
		if (IsThisCharacter(character) && characterMesh != null) {
			// Unlike the left and right handlers, the speed is used as it is, without spinSpeed,
			// and may carry either sign.
			spinValue = speed;
		}
	}
	
	public void HandleSpinStop(CharacterJaltaria character, float speed)
	{
		if (IsThisCharacter(character) && characterMesh != null)
		{
			spinValue = 0.0f;
		}
	}
	
	public void HandleSpinReset(CharacterJaltaria character, float speed)
	{
		if (IsThisCharacter(character) && characterMesh != null)
		{
			spinValue = 0.0f;
			// Restores the menu rotation from the character's meta data.
			characterMesh.transform.localRotation = Quaternion.Euler(charPreview.Meta.meshMenuRotation);
		}
	}

	public void HandleVSVictory()
	{
		// Plays Victory on any victory event, without checking which character is previewed.
		if (characterMesh != null)
		{
			characterMesh.Play("Victory");
		}
	}
		
	public void HandleOnUpdatePreviews()
	{
		// Detect which character to preview
		if (!opponentMode)
		{
			// This forces a rebuild without refreshing the cached tier and weapon id, so the mesh
			// uses the values last stored.
			StartCoroutine(UpdatePreview(CharacterManager.Instance.SelectedCharacter));
		}
		else
		{
            UpdateOpponentPreview();
		}
	}
	
	// A new preview has been selected, update it (or queue it if update in progress)
	public IEnumerator UpdatePreview(CharacterJaltaria charToPreview)
	{
		// Later requests poll once per frame until the running rebuild finishes; coroutines resume
		// one after another, so the first one to wake claims the flag and the rest keep waiting.
		while (updateInProgress)
			yield return new WaitForEndOfFrame();

		updateInProgress = true;

		yield return StartCoroutine(UpdateCharacterMesh(charToPreview));

		updateInProgress = false;
	}

	private void CacheAndDisableAllRenderers(Transform trans, bool clear)
	{
		// The character call clears the list; weapon calls pass false so that their renderers join
		// the same list.
		if (clear)
		{
			disabledRenderers.Clear();
		}

		if (trans != null)
		{
			// Cache and disable all renderers
			Renderer[] childRenderers = trans.GetComponentsInChildren<Renderer>(true);
			
			foreach (var childRenderer in childRenderers)
			{
				// Renderers that are already disabled are not recorded, so
				// EnableAllCachedRenderers leaves them off.
				if (childRenderer.enabled)
				{
					childRenderer.enabled = false;
					disabledRenderers.Add(childRenderer);
				}
			}
		}
	}
	
	private void EnableAllCachedRenderers()
	{
		foreach (var childRenderer in disabledRenderers)
		{
			// Turns on the character and its weapons in the same frame.
			childRenderer.enabled = true;
		}

		disabledRenderers.Clear();
	}
	
	// Update Character Mesh we have without creating garbage
	private IEnumerator UpdateCharacterMesh(CharacterJaltaria charToPreview)
	{
		Animator oldCharacterMesh = characterMesh;

		// Reset so that CheckUpdateWeaponMesh always rebuilds the weapons for the new mesh, even
		// when the weapon id has not changed.
		displayedWeaponId = -1;

        List<string> bundles = new List<string>();
        bundles.Add(charToPreview.Meta.characterName + ".unity3d");
        CoroutineOutParam<Animator> meshInstanceOutParam = new CoroutineOutParam<Animator>();
		// Spawns the mesh at the cached charPreviewTier, far from the scene at 10000 on each axis,
		// and hands back the instance through the out parameter.
		yield return StartCoroutine(charToPreview.Meta.SpawnMeshAsync(charPreviewTier, true, new Vector3(10000f, 10000f, 10000f), Quaternion.identity, meshInstanceOutParam));
		characterMesh = meshInstanceOutParam.value;

		if (characterMesh == null)
		{
			// On failure the old mesh is removed too, and characterMesh stays null so that later
			// handlers do nothing.
			if (oldCharacterMesh != null)
			{
				Destroy(oldCharacterMesh.gameObject);
			}
			Debug.LogError(string.Format("CharacterPreviewAnchor.UpdateCharacterMesh() failed to load the mesh prefab: '{0}'.", charToPreview.Meta.GetMeshPath(charPreviewTier, true)));
			yield break;
		}

		// before parenting it, cache and disable all the renderers
		CacheAndDisableAllRenderers(characterMesh.transform, true);
		
		// Offset, rotation and scale come from the character's meta data and are set relative to
		// this anchor.
		characterMesh.transform.parent = transform;
		characterMesh.transform.localPosition = charToPreview.Meta.meshMenuOffset;
		characterMesh.transform.localRotation = Quaternion.Euler(charToPreview.Meta.meshMenuRotation);
		characterMesh.transform.localScale = charToPreview.Meta.meshMenuScale;

		if (GameManager.Instance != null &&
			GameManager.Instance.CurrentGameState == GameManager.GameState.MISSION_COMPLETE) // we are the mission loot UI now
		{
			characterMesh.Play("Idle");
		}
		else if (MenuUIManager.Instance.StoreMode) // "new" store mode
		{
			characterMesh.Play("Store Idle");
		}
		else
		{
			characterMesh.Play("Versus Idle");
		}

		// Weapons are attached while the renderers are still hidden, so the character never
		// appears without them.
		yield return StartCoroutine(CheckUpdateWeaponMesh(charToPreview));

		EnableAllCachedRenderers();

		// The old mesh stays until the new one is visible, so the preview does not go blank while
		// loading.
		if (oldCharacterMesh != null)
		{
			Destroy(oldCharacterMesh.gameObject);
		}
	}

	protected IEnumerator CheckUpdateWeaponMesh(CharacterJaltaria charToPreview)
	{
		int newWeaponId = charPreviewWeaponID;
		
		// Nothing to do without a character mesh, or when this weapon is already attached.
		if (characterMesh == null || displayedWeaponId == newWeaponId)
		{
			yield break;
		}
		
		// Old weapon meshes are kept until the end and destroyed only after the new ones are set
		// up.
		Renderer oldWeaponMesh = weaponMesh;
		Renderer oldWeaponOffHandMesh = weaponOffHandMesh;
		weaponMesh = weaponOffHandMesh = null;
		
		// The id stays -1 unless the item loads and has an EquipableJaltaria; in that case no
		// weapon is shown and the next rebuild tries again.
		displayedWeaponId = -1;
		LootItem item = LootItem.GetItemById(newWeaponId);
		if (item != null)
		{
			item.LoadResource();
			yield return StartCoroutine(item.WaitForResource());
			
			if (item.prefabObj != null)
			{
				EquipableJaltaria equipable = item.prefabObj.GetComponent<EquipableJaltaria>();
				
				if (equipable != null)
				{
					if (equipable.meshPrefab != null)
					{
						weaponMesh = Instantiate(equipable.meshPrefab, new Vector3(10000f, 10000f, 10000f), Quaternion.identity)
								as Renderer;
						if (weaponMesh != null)
						{
							// before parenting it, cache and disable all the renderers
							CacheAndDisableAllRenderers(weaponMesh.transform, false);
						}

						// Each axis is multiplied by the character's menu scale and negated where
						// the equipable asks for mirroring; for example, prefab scale (1,1,1),
						// menu scale (2,2,2) and mirrorMeshXScale give (-2,2,2).
						Vector3 temp = weaponMesh.transform.localScale;
						temp.x *= charToPreview.Meta.meshMenuScale.x * (equipable.mirrorMeshXScale? -1 : 1);
						temp.y *= charToPreview.Meta.meshMenuScale.y * (equipable.mirrorMeshYScale? -1 : 1);
						temp.z *= charToPreview.Meta.meshMenuScale.z * (equipable.mirrorMeshZScale? -1 : 1);
						weaponMesh.transform.localScale = temp;
					
						if (equipable.offhandMeshPrefab != null)
						{
							weaponOffHandMesh = Instantiate(equipable.offhandMeshPrefab, new Vector3(10000f, 10000f, 10000f), Quaternion.identity) as Renderer;
							if (weaponOffHandMesh != null)
							{
								// before parenting it, cache and disable all the renderers
								CacheAndDisableAllRenderers(weaponOffHandMesh.transform, false);
							}

							// The off-hand mesh is scaled the same way, using its own mirror
							// flags.
							temp = weaponOffHandMesh.transform.localScale;
							temp.x *= charToPreview.Meta.meshMenuScale.x * (equipable.mirrorOffHandMeshXScale? -1 : 1);
							temp.y *= charToPreview.Meta.meshMenuScale.y * (equipable.mirrorOffHandMeshYScale? -1 : 1);
							temp.z *= charToPreview.Meta.meshMenuScale.z * (equipable.mirrorOffHandMeshZScale? -1 : 1);
							weaponOffHandMesh.transform.localScale = temp;
						}
					}
					
					// Load AnimController
					StatWeaponJaltaria stats = equipable.GetComponent<StatWeaponJaltaria>();
					// A weapon with a controller name replaces the character's animator controller
					// with one loaded from bundles, named from the tier 1 mesh name and that
					// controller name.
					if (stats != null && stats.animControllerName != null)
					{
						// Figure out the filename
						string filename = CharacterJaltaria.BuildAnimControllerName(
						                                                       charToPreview.Meta.tier1MeshName, stats.animControllerName);
						if (filename != null)
						{
							RuntimeAnimatorController rac = null;
							BundleLoader bl = new BundleLoader();
							
							yield return StartCoroutine(
							                            bl.LoadAssetFromBundles(filename, 0.1f));
							rac = bl.asset as RuntimeAnimatorController;

							if (rac != null)
							{
								characterMesh.runtimeAnimatorController = rac;
								
								// After the swap, the same context animation chosen in
								// UpdateCharacterMesh is played again on the new controller.
								if (GameManager.Instance != null &&
								    GameManager.Instance.CurrentGameState == GameManager.GameState.MISSION_COMPLETE)
								{
									characterMesh.Play("Idle");
								}
								else if (MenuUIManager.Instance.StoreMode) // "new" store mode
								{
									characterMesh.Play("Store Idle");
								}
								else
								{
									characterMesh.Play("Versus Idle");
								}
							}
						}
					}
					
					if (weaponMesh != null)
					{
						// Attach
						
						//	Don't set the localPosition
						SceneUtils.AttachToSocket(characterMesh.transform, Socket.HAND_R, weaponMesh.transform);
						
						// The off-hand mesh goes to the left hand and is attached only when a
						// main-hand mesh exists.
						if (weaponOffHandMesh != null)
						{
							SceneUtils.AttachToSocket(characterMesh.transform, Socket.HAND_L, weaponOffHandMesh.transform);
						}
					}
					
					displayedWeaponId = newWeaponId;
					
				}
			}
		}
		
		// Old weapons are destroyed in every path past the early exit, including when no new
		// weapon loaded.
		if (oldWeaponMesh != null)
		{
			Destroy(oldWeaponMesh.gameObject);
		}
		if (oldWeaponOffHandMesh != null)
		{
			Destroy(oldWeaponOffHandMesh.gameObject);
		}
	}

	public void CrossFadeAnimationState(string animState, float transitionTime, float delay = 0)
	{
		if (characterMesh != null)
		{
			// A positive delay defers the cross-fade to a coroutine; otherwise it starts now. With
			// no mesh the call is dropped.
			if (delay > 0)
			{
				StartCoroutine(DelayedCrossFade(animState, transitionTime, delay));
			}
			else
			{
				characterMesh.CrossFade(animState, transitionTime);
			}
		}
	}

	protected IEnumerator DelayedCrossFade(string animState, float transitionTime, float delay)
	{
		yield return new WaitForSeconds(delay);
		// Checked again because a failed rebuild during the wait leaves characterMesh null.
		if (characterMesh != null)
		{
			characterMesh.CrossFade(animState, transitionTime);
		}
	}

}
