/*
 * Shows the selected character in a menu: name and level, XP progress, four stat bars, and a 3D
 * model with its melee weapon attached under a marker transform. Activating the menu registers
 * OnAccountLoaded, which calls ShowCharacter. If the static databases are not loaded yet,
 * ShowCharacter subscribes OnDataLoaded and retries when they are. Stats are computed on temporary
 * components that are added to the character object and destroyed afterwards. A coroutine then
 * either respawns the model or only swaps the weapon, using the cached character, tier and weapon
 * id, which deactivation clears.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class MenuCharacterBase: Menu
{
	/// <summary>
	/// Cache of what is currently displayed, compared in ShowCharacter to decide whether the model
	/// must be respawned; -1 means nothing is shown.
	/// </summary>
	protected CharacterJaltaria displayedCharacter;
	protected int displayedTier = -1;
	/// <summary>
	/// -1 forces CheckUpdateWeaponMesh to load the equipped weapon even if its id has not changed.
	/// </summary>
	protected int displayedWeaponId = -1;

	public TextShadowed nameLabel;
	public UnityEngine.UI.Slider xpProgressBar;
	public UnityEngine.UI.Text xpLabel;
	
	public CharacterStatBar healthStatBar;
	public CharacterStatBar attackStatBar;
	public CharacterStatBar energyStatBar;
	public CharacterStatBar armorStatBar;

	public Transform characterMeshLocationMarker;
	/// <summary>
	/// Model instance spawned by UpdateCharacterMesh; the weapon renderers are attached to its hand
	/// sockets.
	/// </summary>
	protected Animator characterMesh;
	protected Renderer weaponMesh;
	protected Renderer weaponOffHandMesh;

	/// <summary>
	/// Toggled by the details button; while true, ShowCharacter leaves the four summary stat bars
	/// untouched.
	/// </summary>
	protected bool viewingDetailedStats = false;
	
	#region overrides
	/// <summary>
	/// Removes the callback added in OnMenuActivate; the null check covers teardown after the
	/// account manager is gone.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if( AccountManager.Instance != null )
		{
			AccountManager.Instance.RemoveAccountLoadedCallback( OnAccountLoaded );
		}
	}

	public override void OnMenuActivate()
	{
		base.OnMenuActivate();
		AccountManager.Instance.AddAccountLoadedCallback( OnAccountLoaded, true );
	}
	
	public override void OnMenuDeactivate()
	{
		base.OnMenuDeactivate();
		
		// Clearing the cache makes the next activation rebuild the model and the weapon from
		// scratch.
		displayedCharacter = null;
		displayedTier = -1;
		displayedWeaponId = -1;

		//By request of tech (commit 17628) this line updates current hit points
		//when user leaves the armory.  Might be better to update only when they have
		//selected a different character, but in this case they'd have extra HP
		//carryover from one battle to the next, so instead they'll get full HP
		//before a fight and full HP after a fight.
		ClientRequests.Instance.UpdateCharacter(CharacterManager.Instance.SelectedCharacter);
	}

	protected virtual void OnAccountLoaded()
	{
		ShowCharacter( CharacterManager.Instance.SelectedCharacter );		
	}

	protected virtual void OnDataLoaded()
	{
		// Unsubscribes before retrying so the handler runs once per wait; ShowCharacter adds it
		// again if data is still missing.
		StaticDataManager.OnDataLoaded -= OnDataLoaded;
		ShowCharacter(CharacterManager.Instance.SelectedCharacter);
	}
	#endregion

	public virtual void ShowCharacter(CharacterJaltaria character)
	{
		if (!StaticDataManager.IsDataLoaded("CharacterDb") || !StaticDataManager.IsDataLoaded("EquipableDb") || !StaticDataManager.IsDataLoaded("XPExport"))
		{
			// Removing before adding keeps a single subscription, however often ShowCharacter is
			// called while waiting.
			StaticDataManager.OnDataLoaded -= OnDataLoaded;
			StaticDataManager.OnDataLoaded += OnDataLoaded;
			return; // wait for loading to complete to continue
		}

		// Compared before the cache is overwritten: a new character or a different tier needs a
		// new model, otherwise only the weapon is checked.
		bool meshDirty = displayedCharacter != character || displayedTier != character.SelectedTier;
		
		displayedCharacter = character;
		displayedTier = character.SelectedTier;

		// These components exist only to compute values and are destroyed below, along with the
		// processors and container returned by GetStatDataForCharacter.
		StatCharacterJaltaria characterStats = character.gameObject.AddComponent<StatCharacterJaltaria>();
		StatWeaponJaltaria weaponStats = character.gameObject.AddComponent<StatWeaponJaltaria>();
		// Init is given Level - 1, so a level 1 character passes 0.
		characterStats.Init(character.Level-1);
		weaponStats.Init(character.Level-1);

		Transform statsContainer;
		List<EquipableJaltaria> statProcessors = CharacterStatsWidget.GetStatDataForCharacter(character, characterStats, weaponStats, out statsContainer);
		
		nameLabel.text = character.Meta.characterName + "  (lvl " + character.Level + ")";

		int currentXp;
		int deltaXp;
		character.LevelProgress(out currentXp, out deltaXp);
		// The float cast avoids integer division; 150 of 600 XP gives 0.25 on the slider.
		xpProgressBar.value = (float)currentXp / deltaXp;
		if(xpLabel != null)
		{
			xpLabel.text =  currentXp + "/" + deltaXp;
		}


		if( !viewingDetailedStats )
		{
			int health = characterStats.maxHealth.IntValue;
			// Weapon damage is scaled by the percentage bonus, truncated, then the flat bonus is
			// added: damage 40, bonus 0.25, flat 5 gives (int)(40*1.25)+5 = 55.
			int attack = (int)(weaponStats.GetIntStatValue(StatWeapon.damageLabel).IntValue * (1f + characterStats.damageBonus.FloatValue)) + characterStats.damageBonusFlat.IntValue;
			int energy = characterStats.GetIntStatValue(StatCharacter.maxPowerLabel).IntValue;
			int armor = characterStats.protectionPhysical.IntValue;

			// The same value is passed as both current and max; the divisors come from
			// CharacterStatsWidget.
			healthStatBar.SetValue( health, health, CharacterStatsWidget.HEALTH_DIVISOR );
			attackStatBar.SetValue( attack, attack, CharacterStatsWidget.ATTACK_DIVISOR );
			energyStatBar.SetValue( energy, energy, CharacterStatsWidget.ENERGY_DIVISOR );
			armorStatBar.SetValue( armor, armor, CharacterStatsWidget.ARMOR_DIVISOR );
		}
		
		// Each processor is told it is unequipped before its object is destroyed.
		foreach( EquipableJaltaria cur in statProcessors )
		{
			cur.Unequipped();
			GameObject.Destroy(cur.gameObject);
		}

		//clean up the stat processing components added to the character object
		GameObject.Destroy(characterStats);
		GameObject.Destroy(weaponStats);
		
		if(statsContainer != null)
		{
			GameObject.Destroy(statsContainer.gameObject);
		}

		// Without a marker there is nowhere to place a model, so only text and bars are updated.
		if(characterMeshLocationMarker != null)
		{
			if(meshDirty)
			{
				StartCoroutine(UpdateCharacterMesh());
			}
			else
			{
				StartCoroutine(CheckUpdateWeaponMesh());
			}
		}
	}

	#region UI
	void OnStatDetailsButtonPressed()
	{
		// Redraws the same character, so character and tier match the cache and only the weapon
		// check runs.
		viewingDetailedStats = !viewingDetailedStats;
		ShowCharacter( displayedCharacter );
	}
	#endregion

	private IEnumerator UpdateCharacterMesh()
	{
		if(characterMeshLocationMarker == null)
		{
			yield return null;
		}

		// Resetting the weapon id makes CheckUpdateWeaponMesh attach a weapon to the new model
		// even when the equipped id is unchanged.
		if(characterMesh != null)
		{
			GameObject.Destroy(characterMesh.gameObject);
			displayedWeaponId = -1;
		}

		// Coroutines cannot use out parameters, so the spawn coroutine fills this holder with the
		// instance.
		CoroutineOutParam<Animator> meshInstanceOutParam = new CoroutineOutParam<Animator>();

		// Spawned far from the scene at 10000 on each axis, then moved under the marker once it is
		// ready.
		yield return StartCoroutine( displayedCharacter.Meta.SpawnMeshAsync( displayedCharacter.SelectedTier, true, new Vector3(10000, 10000, 10000), Quaternion.identity, meshInstanceOutParam ) );

		characterMesh = meshInstanceOutParam.value;
		if(characterMesh == null)
		{
			Debug.LogError( "MenuCharacterBase.UpdateCharacterMesh() failed to load the mesh prefab: '"+displayedCharacter.Meta.GetMeshPath(displayedCharacter.SelectedTier, true)+"'." );
			yield break;
		}
		
		// Offset, rotation and scale come from the character's metadata, so each model fits the
		// menu slot.
		characterMesh.transform.parent = characterMeshLocationMarker;
		characterMesh.transform.localPosition = displayedCharacter.Meta.meshMenuOffset;
		characterMesh.transform.localRotation = Quaternion.Euler(displayedCharacter.Meta.meshMenuRotation);
		characterMesh.transform.localScale = displayedCharacter.Meta.meshMenuScale;
		characterMesh.Play("Store Idle");
		
		// Runs only after the model exists, because the weapon needs a model to attach to.
		yield return StartCoroutine(CheckUpdateWeaponMesh());
	}

	protected IEnumerator CheckUpdateWeaponMesh()
	{
		if(characterMeshLocationMarker == null)
		{
			yield return null;
		}
		
		// Only the melee slot decides which weapon is displayed.
		int newWeaponId = displayedCharacter.EquippedIds[(int)Equipable.SubTypes.MELEE];
		
		// Nothing to do without a model, or when this weapon is already attached.
		if(characterMesh == null || displayedWeaponId == newWeaponId)
		{
			yield break;
		}
		
		if(weaponMesh != null)
		{
			GameObject.Destroy(weaponMesh.gameObject);
			displayedWeaponId = -1;
		}
		
		if(weaponOffHandMesh != null)
		{
			GameObject.Destroy(weaponOffHandMesh.gameObject);
		}
		LootItem item = LootItem.GetItemById( newWeaponId );
		if(item != null)
		{
			item.LoadResource();
			yield return StartCoroutine(item.WaitForResource());
			if(item.prefabObj != null)
			{
				EquipableJaltaria equipable = item.prefabObj.GetComponent<EquipableJaltaria>();
				if(equipable != null)
				{
					weaponMesh = Instantiate(equipable.meshPrefab, new Vector3(10000, 10000, 10000), Quaternion.identity) as Renderer;
					Vector3 scale = weaponMesh.transform.localScale;
					// The prefab's scale is multiplied by the character's menu scale and negated
					// on mirrored axes: prefab 1, menu scale 2 and mirrored X gives -2.
					scale.x *= displayedCharacter.Meta.meshMenuScale.x * (equipable.mirrorMeshXScale? -1: 1);
					scale.y *= displayedCharacter.Meta.meshMenuScale.y * (equipable.mirrorMeshYScale? -1: 1);
					scale.z *= displayedCharacter.Meta.meshMenuScale.z * (equipable.mirrorMeshZScale? -1: 1);
					weaponMesh.transform.localScale = scale;

					if(equipable.offhandMeshPrefab != null)
					{
						weaponOffHandMesh = Instantiate(equipable.offhandMeshPrefab, new Vector3(10000, 10000, 10000), Quaternion.identity) as Renderer;
						scale = weaponOffHandMesh.transform.localScale;
						scale.x *= displayedCharacter.Meta.meshMenuScale.x * (equipable.mirrorOffHandMeshXScale? -1: 1);
						scale.y *= displayedCharacter.Meta.meshMenuScale.y * (equipable.mirrorOffHandMeshYScale? -1: 1);
						scale.z *= displayedCharacter.Meta.meshMenuScale.z * (equipable.mirrorOffHandMeshZScale? -1: 1);
						weaponOffHandMesh.transform.localScale = scale;
					}
					
					StatWeaponJaltaria stats = equipable.GetComponent<StatWeaponJaltaria>();
					if( stats != null && stats.animControllerName != null )
					{
						// A weapon's controller name is combined with the character's tier 1 mesh
						// name; a loaded controller replaces the model's and restarts the idle
						// state.
						string filename = CharacterJaltaria.BuildAnimControllerName( displayedCharacter.Meta.tier1MeshName, stats.animControllerName);
						if(filename != null )
						{
							RuntimeAnimatorController rac = null;

							BundleLoader bl = new BundleLoader();
							yield return StartCoroutine(bl.LoadAssetFromBundles(filename, 0.1f));

							rac = bl.asset as RuntimeAnimatorController;

							if(rac != null)
							{
								characterMesh.runtimeAnimatorController = rac;
								characterMesh.Play("Store Idle");
							}
						}
					}
					// The main weapon goes to the right hand socket, and the optional off-hand
					// mesh to the left.
					SceneUtils.AttachToSocket(characterMesh.transform, Socket.HAND_R, weaponMesh.transform);
					if(weaponOffHandMesh != null)
					{
						SceneUtils.AttachToSocket(characterMesh.transform, Socket.HAND_L, weaponOffHandMesh.transform);
					}
					// Recorded only after attaching, so a failed load leaves the id unset and the
					// next call tries again.
					displayedWeaponId = newWeaponId;
				}
			}
		}
	}
}
