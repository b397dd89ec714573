/*
 * Holds the persistent state of one locally owned character (XP, tier unlock and selection,
 * equipped item ids) and turns it into spawned equipment on a PlayerController. AsyncInit must run
 * first because it stores the owner that Equip and SpawnEquipped parent items to. SpawnEquipment
 * then despawns the old set, loads each id's prefab in slot order and routes it through Equip,
 * which caches the jetpack, weapon and ability components. Levels come from the static
 * masterXPLevelList filled by LoadXPDb and shared by every instance, while ToJSON, FromJSON and
 * CopyFrom move the saved fields between instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/* 
 *  CharacterJaltaria provides persistance for character instances for locally owned characters
 *  These characters can be spawned and interacted with in both the menu context and in game
 *      Por ejemplo:
 *          The menu spawns a character with a full weapon, jetpack, and pet
 *          In game, these instantiated items are then removed (or in the case of the pet, possibly retained) for a modified in game selection 
 */
public class CharacterJaltaria : SmartMonoBehaviour, IComparable 
{
    /// <summary>
    /// Ascending XP thresholds, one per CSV row, where entry i is the XP needed to leave level i+1;
    /// it is shared by every character and replaced wholesale by LoadXPDbFromString.
    /// </summary>
    public static List<int> masterXPLevelList = new List<int>();

    // bare animation controller for character mesh and camera
    const string baseAnimGraphPath = "Dash_BaseAnim";
    /// <summary>
    /// Built controller names are compared against these two constants, and an exact match gets the
    /// .controller extension instead of .overrideController.
    /// </summary>
    const string baseCameraAnimGraphPath = "Dash_Camera_BaseAnim";
    
    // the instantiation owner (menu character / player controller)
    protected PlayerController owner;
    /// <summary>
    /// Set true only when SpawnEquipped finishes its loop, and cleared by DespawnEquipped.
    /// </summary>
    protected bool equipmentSpawned = false;
    /// <summary>
    /// Invoked at the end of each completed SpawnEquipped run, and not invoked when the run stops
    /// early because the owner is gone.
    /// </summary>
    public OnEquipmentSpawned OnEquipmentSpawned;

	public CharacterMeta Meta { get; set; }

	/// <summary>
	/// Item id per slot, indexed by EquipSlot value, with 0 used for an empty non-weapon slot;
	/// ToJSON writes it and FromJSON reads it back.
	/// </summary>
	public int[] EquippedIds { get; private set; }
	/// <summary>
	/// Live spawned components per slot, indexed the same way as EquippedIds and filled by Equip.
	/// </summary>
	public EquipableJaltaria[] EquipSlots { get; protected set; }

	public JetPackBasic JetPackBasic { get; protected set; }
	public JetPackSuper JetPackSuper { get; protected set; }
	public JetPackWeapon JetPackSword { get; protected set; }
	public JetPackAbility JetPackAbility1 { get; protected set; }
	public JetPackAbility JetPackAbility2 { get; protected set; }

	protected int xp = 0;
	protected int selectedTier = 0;
	/// <summary>
	/// -1 means no tier is unlocked, which IsUnlocked reads as locked.
	/// </summary>
	protected int unlockedTier = -1;
	public int XP { get { return xp; } }
	public int Level { get { return GetLevelByXP( xp ); } }
	public int SelectedTier { get { return selectedTier; } }
	public int UnlockedTier { get { return unlockedTier; } }

	public bool IsUnlocked { get { return unlockedTier >= 0; } }

	protected CharacterJaltaria()
	{
		// Both arrays are sized here, so FromJSON can write slots right after AddComponent.
		EquippedIds = new int[EquipableJaltaria.MaxSlots];
		EquipSlots = new EquipableJaltaria[EquipableJaltaria.MaxSlots];
	}

	/// <summary>
	/// Anything that is not a CharacterJaltaria, null included, compares as equal; Meta must be set on
	/// both sides.
	/// </summary>
	public int CompareTo( object obj )
	{
		int compare = 0;
		if( obj is CharacterJaltaria )
			compare = Meta.CompareTo( ( obj as CharacterJaltaria ).Meta );
		return compare;
	}

	/// <summary>
	/// Must finish before equipment is spawned, since the owner stored here is what Equip parents
	/// items to. It waits for the character mesh before adding the global buf instance under the
	/// owner at its origin.
	/// </summary>
	public IEnumerator AsyncInit( PlayerController owner )
	{
		this.owner = owner;
		yield return StartCoroutine( Meta.SpawnMeshForPlayer( owner ) );

		// spawn in global abilities
		Transform globalPrefab = Resources.Load<Transform>( "GlobalBufs" );
		if( globalPrefab != null )
		{
			// create a child instance of the global abilities
			Transform instance = Instantiate<Transform>( globalPrefab );
			if( instance != null )
			{
				instance.transform.parent = owner.transform;
				instance.transform.localPosition = Vector3.zero;
				CharacterManager.Instance.EnableGlobalBufs( instance );
			}
			// A BufManager is added when the prefab has none, so SpawnEventBufs gets a target.
			BufManager bm = instance.GetComponent<BufManager>();
			if( bm == null )
				bm = instance.gameObject.AddComponent<BufManager>();
			
			EventManager.SpawnEventBufs( bm, EventManager.BufLocations.PLAYER, false );
			
		}

		if( Meta.id == 6 ) // HACK: Machine jet id
		{
			// The first-shown tutorial for this character id is offered only outside the tutorial
			// and only if it has not been shown yet.
			if( !TutorialManager.IsInTutorial() && !TutorialManager.HasTutorialShown( TutorialId.JetFirstShown ) )
				TutorialManager.ShowTutorialIfNeeded( TutorialId.JetFirstShown );
		}
	}

	/// <summary>
	/// Returns the first level whose threshold the XP is below. With thresholds [100, 250, 500], 0
	/// XP gives 1, 180 gives 2, and 250 or more gives 3, which is the list count. An empty list
	/// gives 0.
	/// </summary>
	public static int GetLevelByXP( int inXP )
	{
		for( int i = 0; i < masterXPLevelList.Count; ++i )
		{
			int requiredXP = masterXPLevelList[ i ];
			if( inXP < requiredXP )
				return i + 1;
		}

		return masterXPLevelList.Count;
	}

	/// <summary>
	/// The top level equals the threshold count, which matches what GetLevelByXP returns past the
	/// last threshold.
	/// </summary>
	public static int GetMaxLevel()
	{
		return masterXPLevelList.Count;
	}

	/// <summary>
	/// Inverse of GetLevelByXP, where level n starts at threshold n-2. With [100, 250, 500], level
	/// 2 gives 100, level 3 gives 250, and any level above 3 gives 500, the last threshold.
	/// </summary>
	public int GetMinXPForLevel( int level )
	{
		// Level catches
		if( level <= 1 )
			return 0;
		if( level > masterXPLevelList.Count )
			return masterXPLevelList[ masterXPLevelList.Count - 1 ];

		// Otherwise
		return masterXPLevelList[ level - 2 ];
	}

	/// <summary>
	/// Both values are relative to the start of the current level. With [100, 250, 500] and 180 XP,
	/// the level is 2 and its start is 100, so progress is 80 and requirement is 250 - 100 = 150.
	/// At the top level the next start is clamped to the last threshold, so 600 XP gives level 3,
	/// progress 350 and requirement 250.
	/// </summary>
	public void LevelProgress(out int progress, out int requirement)
	{
		int level = Level;
		int xpMinLevel = GetMinXPForLevel( level );
		
		progress = xp - xpMinLevel;
		requirement = GetMinXPForLevel( level + 1 ) - xpMinLevel;
	}

	/// <summary>
	/// Fails for a tier at or below the one already unlocked, or when the card inventory or game
	/// money is below the tier's requirement. On success it consumes the cards and rebuilds the
	/// loadout from the tier's defaults.
	/// </summary>
	public bool UnlockTier( int tier )
	{
		if( tier <= UnlockedTier )
			return false;

		int currentCharacterCards = AccountManager.Instance.GetInventoryQuantityByItemId( Meta.characterCardItemId );
		int requiredCards = Meta.GetUnlockRequirement( tier );
		int requiredMoney = Meta.GetUnlockCost( tier );

		if( currentCharacterCards >= requiredCards && AccountManager.Instance.GameMoney >= requiredMoney )
		{
			unlockedTier = tier;
			AccountManager.Instance.ReduceInventoryQuantityByItemId( Meta.characterCardItemId, requiredCards );

			int[] defaultEquippedIds = Meta.GetDefaultEquippedIds( tier );
			for( int i = 0; i < defaultEquippedIds.Length && i < EquippedIds.Length; ++i )
			{
				// If the item is not hidden, then only change what the item is if it's in our inventory
				StatItemJaltaria invItem = InventoryManager.GetItemById( EquippedIds[i] );
				if( invItem != null && invItem.LootItem.type != LootItem.ItemType.ITEM_HIDDEN )
					defaultEquippedIds[i] = EquippedIds[i];
			}

			// EquippedIds now refers to the defaults array, so its length becomes that array's
			// length.
			EquippedIds = defaultEquippedIds;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Stores the value as given; unlock state is not checked here.
	/// </summary>
	public void SelectTier( int tier )
	{
		selectedTier = tier;
	}

	/// <summary>
	/// Counts every slot that holds the id, so an item worn in two slots counts 2; EquipItemToSlot
	/// compares this count with the owned quantity.
	/// </summary>
	public int GetEquippedCountForItemID( int itemID )
	{
		int count = 0;

		foreach( int id in EquippedIds )
			if( id == itemID )
				count ++;

		return count;
	}
	
	public static bool ItemAllowedInInventory( int itemId )
	{
		return	itemId > 0 && 
				!( itemId >= 500 && itemId <= 999 ) && // hide unarmed
				!( itemId >= 20000 && itemId <= 29999 ) && // pets
				!( itemId >= 60000 && itemId <= 69999 ) ; // JetPackSaws
	}

	/// <summary>
	/// Checks that the equipped items still fit in inventory after crafting consumes itemsUsed
	/// craftCount times. For example, itemsUsed {300: 2} with craftCount 3 gives 6, and a weapon
	/// slot holding 300 makes 7; with only 6 owned, 300 lands in unequippedItems and the result is
	/// false. Each slot adds one, so an id in two slots is counted twice but listed once.
	/// </summary>
	public bool VerifyEquipStateMinusCraftList( Dictionary<int, int> itemsUsed, int craftCount, out HashSet<int> unequippedItems )
	{
		// The dictionary is copied so the caller's counts are not scaled in place.
		Dictionary<int, int> itemTotals = new Dictionary<int, int>( itemsUsed );
		unequippedItems = new HashSet<int>();

		bool allOkay = true;

		// Update our total equipment
		foreach( int key in itemsUsed.Keys )
			itemTotals[ key ] *= craftCount;

		// Check all equipped items
		for( int jj = 0; jj < (int)EquipSlot.COUNT; ++jj )
		{
			// Pet and jetpack slots are left out of the count. Indexing EquippedIds up to
			// EquipSlot.COUNT requires the array to have at least that many entries.
			if( jj == (int)EquipSlot.PET || jj == (int)EquipSlot.JETPACK )
				continue;

			int id = EquippedIds[ jj ];

			// Ids that ItemAllowedInInventory rejects, 0 included, are skipped and so cannot fail
			// the check.
			if( !ItemAllowedInInventory( id ) )
				continue;

			// Add or increment
			if( itemTotals.ContainsKey( id ) )
				itemTotals[ id ]++;
			else
				itemTotals[ id ] = 1;

			// Check if the consolidated total is over what is held
			int actualCount = AccountManager.Instance.GetInventoryQuantityByItemId( id );
			if( actualCount < itemTotals[id] )
			{
				allOkay = false;
				unequippedItems.Add( id );
			}
		}

		return allOkay;
	}
	
	public bool EquipItemToSlot( int itemID, int slot )
	{
		// Returns true without any change when the slot already holds the id.
		if( EquippedIds[slot] == itemID )
			return true;

		// just set no item if trying to equip 0
		if( itemID == 0 ) 
		{
			// An emptied weapon slot falls back to the character's unarmed weapon id rather than
			// 0.
			if( slot == (int)EquipSlot.WEAPON )
				EquippedIds[ slot ] = Meta.unarmedWeaponItemId;
			else
				EquippedIds[ slot ] = 0;

			return true;
		}

		// make sure the item is owned and that it's not already being used
		int quantity = AccountManager.Instance.GetInventoryQuantityByItemId( itemID );
		int equippedCount = GetEquippedCountForItemID( itemID );
		// A copy must be owned beyond those already worn: with 2 owned and 1 equipped elsewhere
		// the equip goes ahead, but with 1 owned and 1 equipped it fails. The target slot holds a
		// different id at this point, so it is not part of the count.
		if( quantity > equippedCount )
		{
			// also, don't allow equipment if character is not the required level
			StatItemJaltaria item = InventoryManager.GetItemById( itemID );
			// An unknown id fails here, as does a character below the item's required level.
			if( item != null && Level >= item.requiredLevel.GetAsInt().IntValue )
			{
				EquippedIds[ slot ] = itemID;
				return true;
			}
		}

		return false;
	}
    
    /// <summary>
    /// Loads the mesh-specific animator for the weapon, and for a PlayerController the camera
    /// animator as well, then attaches the main and offhand meshes to the right and left hand
    /// sockets. Equip passes setAnimController false for abilities, so only their meshes are
    /// attached. Load failures are logged and leave the current controllers in place.
    /// </summary>
    public static void EquipWeapon( EquipableJaltaria equipable, string meshName, EntityController owner, bool setAnimController = true )
    {
        if (setAnimController)
        {
            StatWeaponJaltaria weapon = equipable.GetComponent<StatWeaponJaltaria>();

            //animation controller
            if( weapon != null && weapon.animControllerName != null )
            {
                // Attach animation controller to player based on character mesh Name and weapon (e.g. CoalMinerT1 + _Stick.overrideController)
                string animControllerName = BuildAnimControllerName( meshName, weapon.animControllerName );
                if (animControllerName != null)
                {
                    RuntimeAnimatorController animController = null;
                    animController = BundleLoader.LoadAssetFromBundlesSync<RuntimeAnimatorController>(animControllerName);

                    if( animController != null )
                    {
                        owner.SetAnimationController( animController );
                    }
                    else
                    {
                        Debug.LogWarning("Failed to load Animation Controller: " + animControllerName);
                    }
                }

                // Camera Animator
                if( owner is PlayerController )
                {
                    string cameraAnimControllerName = BuildCameraAnimControllerName( meshName, weapon.animControllerName );
                    if (cameraAnimControllerName != null)
                    {
                        RuntimeAnimatorController animController = null;
                        animController = BundleLoader.LoadAssetFromBundlesSync<RuntimeAnimatorController>(cameraAnimControllerName);

                        if( animController != null )
                        {

                            // The camera animator is replaced only when the player has a camera
                            // volume controller whose cameraAnimController is set.
                            if( ( owner as PlayerController ).CameraVolumeController != null && ( (owner as PlayerController).CameraVolumeController as CameraController ).cameraAnimController != null )
                            {
                                ( (owner as PlayerController).CameraVolumeController as CameraController ).cameraAnimController.runtimeAnimatorController = animController;
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Failed to load Camera Animation Controller: " + cameraAnimControllerName);
                        }
                    }
                }
            }
        }

        //geometry        
        if (equipable.meshPrefab != null)
        {            
            Renderer meshRenderer = Instantiate<Renderer>(equipable.meshPrefab);
            owner.AttachToSocket(meshRenderer, Socket.HAND_R);

            // Each mirror flag negates that axis of the prefab's own scale after the mesh is
            // attached to its socket.
            meshRenderer.transform.localScale = new Vector3( meshRenderer.transform.localScale.x * ( equipable.mirrorMeshXScale ? -1f : 1f ),
                                                                meshRenderer.transform.localScale.y * ( equipable.mirrorMeshYScale ? -1f : 1f ),
                                                                meshRenderer.transform.localScale.z * ( equipable.mirrorMeshZScale ? -1f : 1f ) );

            equipable.SetMeshPrefabInstance(meshRenderer);
        }

        if (equipable.offhandMeshPrefab != null)
        {
            Renderer offhandRenderer = Instantiate<Renderer>(equipable.offhandMeshPrefab);
            owner.AttachToSocket(offhandRenderer, Socket.HAND_L);

            offhandRenderer.transform.localScale = new Vector3( offhandRenderer.transform.localScale.x * ( equipable.mirrorOffHandMeshXScale ? -1f : 1f ),
                                                                offhandRenderer.transform.localScale.y * ( equipable.mirrorOffHandMeshYScale ? -1f : 1f ),
                                                                offhandRenderer.transform.localScale.z * ( equipable.mirrorOffHandMeshZScale ? -1f : 1f ) );

            equipable.SetOffhandMeshPrefabInstance(offhandRenderer);
        }
    }

    /// <summary>
    /// Replaces whatever occupies the slot. The old item gets Unequipped, and the new one is
    /// recorded in both arrays, parented to the owner (pets excepted) and has its slot-specific
    /// component cached. Nothing happens when the item refuses the slot.
    /// </summary>
    protected void Equip(EquipableJaltaria equipable, EquipSlot targetSlot)
    {        
		int slotValue = (int)targetSlot;
        if(equipable.CanEquipToSlot(slotValue))
        {
            if (EquipSlots[ slotValue ] != null) EquipSlots[ slotValue ].Unequipped();

            EquipSlots[ slotValue ] = equipable;
			EquippedIds[ slotValue ] = equipable.ItemID;

            if (targetSlot != EquipSlot.PET)
            {
                equipable.transform.parent = owner.transform;

                // Falls back to the owner's origin when PositionAtSocket reports that no CENTER
                // position was applied.
                if (!SceneUtils.PositionAtSocket(owner.transform, Socket.CENTER, equipable.transform))
                    equipable.transform.localPosition = Vector3.zero;

                equipable.transform.localRotation = Quaternion.identity;
            }

            switch (targetSlot)
            {
                case EquipSlot.JETPACK:
                    this.JetPackBasic = equipable.GetComponent<JetPackBasic>();
                    break;

                case EquipSlot.JETPACK_SUPER:
                    this.JetPackSuper = equipable.GetComponent<JetPackSuper>();
                    break;

                case EquipSlot.WEAPON:
                {                    
                    this.JetPackSword = equipable.GetComponent<JetPackWeapon>();
                    // The animator lookup uses the tier-1 mesh name whatever tier is selected.
                    EquipWeapon(equipable, Meta.tier1MeshName, owner);
                }
                break;
                case EquipSlot.PET:
                    {                      
                        PetController petController = equipable.GetComponent<PetController>();
                        petController.InitWithAttachment(true);
                    }                    
                    break;
                case EquipSlot.ABILITY1:
                    this.JetPackAbility1 = equipable.GetComponent<JetPackAbility>();
                    EquipWeapon(equipable, Meta.tier1MeshName, owner, false);
                    break;
                         
                case EquipSlot.ABILITY2:
                    this.JetPackAbility2 = equipable.GetComponent<JetPackAbility>();
                    EquipWeapon(equipable, Meta.tier1MeshName, owner, false);
                    break;   
            }

            // Called last, after the slot arrays and the cached components are set.
            equipable.Equipped(slotValue);
        }
    }

    /// <summary>
    /// Builds an asset name from the mesh name without its tier suffix plus the part of animName
    /// from its first underscore. For example, mesh HeroT3 with anim Hero_Sword gives
    /// Hero_Sword.overrideController. Mesh DashT2 with anim X_BaseAnim gives Dash_BaseAnim, which
    /// is the base graph, so .controller is used instead. Returns null when animName has no
    /// underscore.
    /// </summary>
    public static string BuildAnimControllerName(string meshName, string animName)
    {
        string animControllerName = meshName;

        // remove the tier suffix to get the 'base' animation controller
        if( animControllerName.EndsWith("T1") || animControllerName.EndsWith("T2") || animControllerName.EndsWith("T3") )
            animControllerName = animControllerName.Substring(0, animControllerName.Length - 2);

        int idx = animName.IndexOf('_');
        if (idx >= 0)
        {            
            animControllerName += animName.Substring(idx);

            if (animControllerName == baseAnimGraphPath)
                animControllerName += ".controller";
            else
                animControllerName += ".overrideController";

            return animControllerName;
        }

        return null;
    }

    /// <summary>
    /// Follows the same rules as BuildAnimControllerName, with _Camera inserted after the base mesh
    /// name. Mesh DashT1 with anim X_BaseAnim gives Dash_Camera_BaseAnim.controller, and mesh
    /// HeroT3 with anim Hero_Sword gives Hero_Camera_Sword.overrideController.
    /// </summary>
    public static string BuildCameraAnimControllerName(string meshName, string animName)
    {
        string animControllerName = meshName;

        // remove the tier suffix to get the 'base' animation controller
        if( animControllerName.EndsWith("T1") || animControllerName.EndsWith("T2") || animControllerName.EndsWith("T3") )
            animControllerName = animControllerName.Substring(0, animControllerName.Length - 2);
        
        animControllerName += "_Camera";

        int idx = animName.IndexOf('_');
        if (idx >= 0)
        {
            animControllerName += animName.Substring(idx);

            if (animControllerName == baseCameraAnimGraphPath)
                animControllerName += ".controller";
            else
                animControllerName += ".overrideController";

            return animControllerName;
        }

        return null;
    }

	// Asynchronously spawn equipment
	public void SpawnEquipment()
	{
		// StopAllCoroutines cancels an earlier spawn still in progress, along with any other
		// coroutine running on this component, before the new one starts.
		StopAllCoroutines();
		StartCoroutine( SpawnEquipped() );
	}

    public IEnumerator SpawnEquipped()
    {
        // Old instances are destroyed first, while EquippedIds is kept so the same loadout is
        // rebuilt.
        DespawnEquipped();

        // For each item id, find the prefab and then spawn the prefab.
        // The prefab will handle its own equip logic, we just need to call it.
        for (int i = 0; i < EquippedIds.Length; ++i)
        {            
            // The slot index is cast to EquipSlot, so EquippedIds order must follow the enum.
            // Unknown ids or prefabs without an EquipableJaltaria leave the slot empty.
            LootItem item = LootItem.GetItemById(EquippedIds[i]);

            if (item != null)
            {
                item.LoadResource();                
                // Items load one at a time in slot order, each waiting for its resource before the
                // next one starts.
                yield return StartCoroutine(item.WaitForResource());

                // Stops without setting equipmentSpawned or raising OnEquipmentSpawned when the
                // owner was destroyed during the wait.
                if(owner == null)
                {
                    yield break;
                }

                if (item.prefabObj != null)
                {					
                    GameObject spawned = Instantiate<GameObject>(item.prefabObj);					
                    EquipableJaltaria equipable = spawned.GetComponent<EquipableJaltaria>();

                    if (equipable != null )
                    {
                        equipable.Init(item);
                        Equip(equipable, (EquipSlot)i);
                    }
                }
            }
        }

        equipmentSpawned = true;
        
        if(OnEquipmentSpawned != null)
            OnEquipmentSpawned();
    }

    /// <summary>
    /// Destroys each spawned item but leaves the EquipSlots entries and EquippedIds as they are;
    /// Equip overwrites a slot's entry when that slot is filled again.
    /// </summary>
    public void DespawnEquipped()
    {
        foreach (EquipableJaltaria e in EquipSlots)
        {
            if (e != null)
            {
                Destroy(e.gameObject);
            }
        }

        equipmentSpawned = false;
    }

    /// <summary>
    /// The field names differ in case from the keys FromJSON compares, but FromJSON lowercases
    /// keys, so this output reads back. CharacterID is left out when Meta is unset.
    /// </summary>
    public JSONObject ToJSON()
    {
        JSONObject result = new JSONObject(JSONObject.Type.OBJECT);

		result.AddField( "XP", xp );
		result.AddField( "SelectedTier", selectedTier );
		result.AddField( "UnlockedTier", unlockedTier );

		if( Meta != null )
			result.AddField( "CharacterID", Meta.id );

        JSONObject equippedArr = new JSONObject(JSONObject.Type.ARRAY);
        foreach (int id in EquippedIds)
            equippedArr.Add(id);
        
        result.AddField("equipped", equippedArr);

        return result;
    }
    
    public static CharacterJaltaria FromJSON(GameObject owner, JSONObject json)
    {
        // A new component is added to the owner rather than an existing one being reused.
        CharacterJaltaria spawnedObj = owner.AddComponent<CharacterJaltaria>();
        spawnedObj.FromJSON(json);
        return spawnedObj;
    }

    /// <summary>
    /// Keys are matched case-insensitively, and unknown keys are ignored. A character id missing
    /// from the master dictionary leaves Meta unchanged. An equipped array longer than MaxSlots is
    /// cut off, and a shorter one leaves the remaining slots as they were.
    /// </summary>
    public void FromJSON(JSONObject json)
    {
        for (int i = 0; i < json.list.Count; ++i)
        {
            string key = json.keys[i].ToLower();
            JSONObject obj = json.list[i];
            
        	if(key == "xp")
        		xp = (int)obj.n;
    		else if( key == "selectedtier" )
    			selectedTier = (int)obj.n;
    		else if( key == "unlockedtier" )
    			unlockedTier = (int)obj.n;
            else if(key == "equipped" && obj.type == JSONObject.Type.ARRAY)
            {
                for (int e = 0; e < obj.list.Count && e < EquipableJaltaria.MaxSlots; ++e)
                    EquippedIds[e] = (int)(obj.list[e].n);
            }
            else if (key == "characterid")
            {
                int id = (int)obj.n;
                if (CharacterManager.masterCharacterMetaDict.ContainsKey(id))
                    Meta = CharacterManager.masterCharacterMetaDict[id];
            }
        }
    }

    /// <summary>
    /// Copies the saved fields but not any spawned equipment. EquippedIds becomes the same array
    /// instance as the other character's, so later slot changes on either one show in both.
    /// </summary>
    public void CopyFrom(CharacterJaltaria other)
    {
    	Meta = other.Meta;
		xp = other.xp;
		selectedTier = other.selectedTier;
		unlockedTier = other.unlockedTier;
        EquippedIds = other.EquippedIds;
    }

    /// <summary>
    /// When the data file is not available yet, loading is deferred to
    /// StaticDataManager.OnDataReady. Removing the handler before adding it keeps it subscribed at
    /// most once across repeated calls.
    /// </summary>
    public static void LoadXPDb()
    {
        string csvData = StaticDataManager.LoadDataFile("XPExport.csv");
        if (csvData != null)
        {
            LoadXPDbFromString(csvData);
        }
        else
        {
            StaticDataManager.OnDataReady -= LoadXPDbCallback;
            StaticDataManager.OnDataReady += LoadXPDbCallback;
        }        
    }

    public static void LoadXPDbCallback()
    {
        // Unsubscribes itself first so it runs once per subscription; if the file is still
        // unavailable, the table stays as it was.
        StaticDataManager.OnDataReady -= LoadXPDbCallback;
        string csvData = StaticDataManager.LoadDataFile("XPExport.csv");
        if (csvData != null)
        {
            LoadXPDbFromString(csvData);
        }
    }

    /// <summary>
    /// Replaces the table with the first column of each row that parses as an int, so header or
    /// blank rows are skipped. Rows are kept in file order, which GetLevelByXP reads as ascending
    /// thresholds.
    /// </summary>
    public static void LoadXPDbFromString(string csvData)
    {
		// Load our XP tables
		masterXPLevelList.Clear();
		CsvReader reader = new CsvReader( csvData );
		while( !reader.EOF )
		{
			string[] row = reader.ReadRow();

			if( row != null )
			{
				if( row.Length >= 1 )
				{
					int xp;
					if( int.TryParse( row[0], out xp ) )
						masterXPLevelList.Add( xp );
				}
			}
		}
        // The flag is set even when no row parsed.
        StaticDataManager.SetDataLoadedFlag("XPExport", true);
	}
}
