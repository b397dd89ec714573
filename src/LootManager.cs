/*
 * Moves collected loot and keeps the loot of a mission. LootControllerBase flies a world object
 * toward the player once attraction is forced or the object is within the attract radius, and
 * picks it up within pickUpRadius of the player's center. LootDropController flies an icon on the
 * UI camera along a random spline, from where the source appears on screen to a HUD target. It
 * then grants the item through LootManager.CreateItem, despawns and notifies the HUD anchors.
 * LootManager also loads the recipe, loot table and loot chest data. When the files are not loaded
 * yet, it waits for StaticDataManager.OnDataReady.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LootControllerBase : MonoBehaviour
{
	public float speed = 2.0f;
	public float accel = .001f;
	public float pickUpRadius = 1.0f;
	public float playerAttractRadius;

	protected bool playerAttactActive;
	protected float currentSpeed;
	protected Vector3 offsetDestination = Vector3.zero;
	protected PlayerController playerTarget;
	protected StatCharacterJaltaria playerStats;

	public VfxManager trailParticlePrefab;
	public VfxManager impactEffectPrefab;
	
	protected VfxManager trailVfx;
	
	[NonSerialized, HideInInspector]
	public bool hasReachedPlayer;
	
	public static PrefabSpawnPool FxPool
	{
		get
		{
			// The pool is looked up by name on every access.
			return PrefabSpawnPool.GetSpawnPool("LootControllerPrefabs");
		}
	}

	public bool PlayerAttractActive
	{
		get
		{
			return playerAttactActive;
		}
	}

	public virtual void Init()
	{
		FindPlayer();
		hasReachedPlayer = false;
		playerAttactActive = false;
		
		EnableTrailVFX();
	}
	
	public virtual void EnableTrailVFX()
	{
		if (trailParticlePrefab!=null)
		{
			Transform prefabInstance = FxPool.SpawnWithParent(trailParticlePrefab.transform, transform);
			trailVfx = prefabInstance.GetComponent<VfxManager>();
			trailVfx.StartFx(0, transform, FxPool);
		}
	}
	
	public virtual void DisableTrailVFX()
	{
		if (trailVfx!=null)
		{
			trailVfx.EndFx(false);
			// The ending trail is re-parented one level up before the reference is dropped, so it
			// no longer sits under this object if it was a direct child.
			trailVfx.transform.parent = trailVfx.transform.parent.parent;
			trailVfx = null;
		}
	}

	protected virtual bool FindPlayer()
	{
		// Takes the first PlayerController on the PLAYER team. If none is found it returns false
		// and leaves the fields as they were.
		var team = GameManager.Instance.GetEntitiesOnTeam(Team.PLAYER);
		if (team!=null)
		{
			foreach (var entity in team)
			{
				var player = entity as PlayerController;
				if (player!=null)
				{
					playerTarget = player;
					if (playerTarget!=null)
					{
						playerStats = playerTarget.GetComponent<StatCharacterJaltaria>();
						// The target is stored as an offset from the player's root, so each frame
						// aims at the player's center as the player moves.
						offsetDestination = playerTarget.Center - playerTarget.transform.position;
						return true;
					}
				}
			}
		}

		return false;
	}
	
	protected virtual void Update()
	{
		// Nothing runs after pickup. Without a player, the search is retried every frame.
		if (hasReachedPlayer || (playerTarget == null && !FindPlayer()))
		{
			return;
		}

		if (ShouldAttractTowardsPlayer())
		{
			MoveTowardsPlayer();
		}
		else
		{
			CheckForPickUp();
		}
	}
	
	protected virtual bool CheckForPickUp()
	{
		Vector3 destination = playerTarget.transform.position+offsetDestination;
		// Squared distances spare a square root: a radius of 1.5 is compared against 2.25.
		float distSqr = (destination-transform.position).sqrMagnitude;
		float pickUpRadiusSqr = pickUpRadius*pickUpRadius;
		
		if (distSqr <= pickUpRadiusSqr)
		{
			hasReachedPlayer = true;
			PickUp();
			return true;
		}
		
		return false;
	}
	
	public void AttrackTowardsPlayer()
	{
		playerAttactActive = true;
	}
	
	protected virtual bool ShouldAttractTowardsPlayer()
	{
		// Once attraction is set, by AttrackTowardsPlayer or by entering the radius, it stays on.
		if (playerAttactActive)
		{
			return true;
		}
		
		// A playerAttractRadius of 0 or less turns off attraction by proximity.
		if (playerAttractRadius > 0)
		{
			Vector3 destination = playerTarget.transform.position+offsetDestination;
			float distSqr = (destination-transform.position).sqrMagnitude;
			float attractRadius = playerAttractRadius;
			if (playerStats)
			{
				// pickupRadiusBonus widens the radius by a fraction: a radius of 2 with a bonus of
				// 0.5 gives 3, compared as 9.
				attractRadius *= 1f+playerStats.pickupRadiusBonus.FloatValue;
			}

			float attractRadiusSqr = attractRadius*attractRadius;
			
			playerAttactActive = distSqr<=attractRadiusSqr;
			return playerAttactActive;
		}
		
		return false;
	}
	
	protected virtual void MoveTowardsPlayer()
	{
		// Speed builds by accel per second of scaled time, and Init does not reset it.
		currentSpeed += Time.deltaTime*accel;
		
		// Pickup is checked before the step, so the object stops moving on the frame it comes into
		// range.
		if (CheckForPickUp())
		{
			return;
		}
		
		ApplyVelocity(1);

	}
	
	protected virtual void ApplyVelocity(float speedScalar)
	{
		Vector3 destination = playerTarget.transform.position+offsetDestination;
		// The object moves straight at the player's center at currentSpeed per second and turns to
		// face its direction of travel.
		Vector3 forward = (destination-transform.position).normalized;
		float speed = currentSpeed*Time.deltaTime;
		transform.position += forward * speed;
		
		transform.rotation = Quaternion.LookRotation(forward);
	}
	
	public virtual void PickUp()
	{
		DisableTrailVFX();

		if (impactEffectPrefab!=null)
		{
			Transform prefabInstance = FxPool.Spawn(impactEffectPrefab.transform, transform.position, transform.rotation);
			VfxManager vfx = prefabInstance.GetComponent<VfxManager>();
			vfx.StartFx(0, transform, FxPool);
		}
	}
}

public class LootDropController : MonoBehaviour
{
	protected Xft.Spline spline = new Xft.Spline();
	
	public float uiCameraDepth = 600;
	
	protected float splinePerc;
	protected float splineSpeed;
	protected float splineDistance;
	protected float splineProgress;
	
	public int numPointsAroundMiddle;
	public float minTravelTime = 1;
	public float maxTravelTime = 1.5f;
	public float minDistAroundMiddle = 0.5f;
	public float maxDistAroundMiddle = 1f;
	
	protected PlayerController playerTarget;
	
	protected PrefabSpawnPool myParentPool;
	
	public VfxManager trailParticlePrefab;
	public VfxManager impactEffectPrefab;
	
	[LootItemId]public int itemId;
	public int quantity = 1;

	protected Vector3 destinationPos;
	
	protected VfxManager trailVfx;

	public static PrefabSpawnPool FxPool
	{
		get
		{
			return PrefabSpawnPool.GetSpawnPool("LootDropPrefabs");
		}
	}

	public LootItem Item
	{
		get
		{
			// This is null when itemId is not in LootItem.masterItemDict.
			return !LootItem.masterItemDict.ContainsKey(itemId) ? null : LootItem.masterItemDict[itemId];
		}
	}

    public void Init(GameObject source, GameObject targetObj=null, PrefabSpawnPool parentPool=null)
	{
		myParentPool = parentPool;
		FindPlayer();
		
		// The source's viewport position on the main camera is reused on the UI camera at the same
		// viewport depth, so the drop starts where the source appears on screen. midPos is the
		// screen center at that depth.
		Vector3 sourceInViewportPos = Camera.main.WorldToViewportPoint(source.transform.position);
		Vector3 pos = UICamera.Instance.GetComponent<Camera>().ViewportToWorldPoint(sourceInViewportPos);
		Vector3 midPos = UICamera.Instance.GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0.5f, 0.5f, sourceInViewportPos.z));
		
		EnableTrailVFX();
		
		transform.parent = UICamera.Instance.GetComponent<Camera>().transform;
		transform.position = pos;
		// The projected x and y are kept under the UI camera, but the local depth is fixed to
		// uiCameraDepth.
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, uiCameraDepth);
		SceneUtils.ApplyLayer(transform, LayerMask.NameToLayer("UI"));
		Vector3 origin = transform.position;
		Vector3 target = midPos;
		// The target defaults to LootChestAnchor.Instance, which must then exist.
		Vector3 actualTarget = GetTargetPosition(targetObj!=null?targetObj:LootChestAnchor.Instance.gameObject);
		destinationPos = actualTarget;
		// All control points share the origin's world z, so the path stays in one plane.
		target.z = actualTarget.z = origin.z;
		
		//start
		spline.Clear();
		// Each control point gets a random direction in the XY plane as its second argument. Two
		// jittered points open the path and two close it.
		spline.AddControlPoint(origin, Quaternion.AngleAxis(UnityEngine.Random.Range(-180f, 180f), Vector3.forward) * Vector3.right);
		spline.AddControlPoint(origin+new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f), 0), Quaternion.AngleAxis(UnityEngine.Random.Range(-180f, 180f), Vector3.forward) * Vector3.right);
		
		//middle
		if (numPointsAroundMiddle>0)
		{
			// The middle points sweep around the screen center, from the center-to-origin
			// direction the long way round to the center-to-target direction. With 2 here and 90
			// degrees between the two directions, 3 points sit near 90, 180 and 270 degrees of a
			// 270-degree sweep, each jittered by up to a quarter of the step.
			int numPoints = numPointsAroundMiddle+1;

			Vector3 mid = origin-target;
			Vector3 midForward = mid.normalized;
			Vector3 targetForward = (actualTarget-target).normalized;
			float angle = Mathf.Acos(Vector3.Dot(midForward, targetForward))*Mathf.Rad2Deg;
			angle = 360-angle;

			Vector3 rightVector = Vector3.Cross(midForward, targetForward);

			angle /= numPoints;
			
			for (int i=0;i<numPoints;++i)
			{
				float dir = 1;
				// The sign of the cross product's z picks the turning direction that reaches the
				// target direction along the longer arc.
				if (rightVector.z>0)
				{
					dir = -1;
				}
										
				Vector3 forward = Quaternion.AngleAxis(((angle*(i+1))+UnityEngine.Random.Range(-angle*0.25f, angle*0.25f))*dir, Vector3.forward) * midForward;
				float dist = UnityEngine.Random.Range(minDistAroundMiddle, maxDistAroundMiddle);
				Vector3 pt = target + (dist * forward);

				spline.AddControlPoint(pt, Quaternion.AngleAxis(UnityEngine.Random.Range(-180f, 180f), Vector3.forward) * Vector3.right);
			}	
		}
		else
		{
			// With no middle points, a single jittered point near the origin is used instead.
			spline.AddControlPoint(origin+new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), UnityEngine.Random.Range(-0.5f, 0.5f), 0), 
				Quaternion.AngleAxis(UnityEngine.Random.Range(-180f, 180f), Vector3.forward) * Vector3.right);
		}
		
		//target
		spline.AddControlPoint(actualTarget, Quaternion.AngleAxis(UnityEngine.Random.Range(-180f, 180f), Vector3.forward) * Vector3.right);
		spline.AddControlPoint(actualTarget+new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f), 0), Quaternion.AngleAxis(UnityEngine.Random.Range(-180f, 180f), Vector3.forward) * Vector3.right);
		
		spline.RefreshSpline();
		splineDistance = spline.Segments[spline.Segments.Count-1].Dist;
		splineProgress = 0;
		splinePerc = 0;
		
		// The travel time is clamped to at least 0.01 s before it is inverted: 1.25 s gives 0.8 of
		// the path per second.
		splineSpeed = 1/(Mathf.Max(UnityEngine.Random.Range(minTravelTime, maxTravelTime), 0.01f));
	}

	Vector3 GetTargetPosition(GameObject targetObj)
	{
		RectTransform targetRectTransform = targetObj.GetComponent<RectTransform>();
		Vector3 actualTarget;
		
		if (targetRectTransform==null)
		{
			// A world-space target is located through the main camera's viewport.
			actualTarget = Camera.main.WorldToViewportPoint(targetObj.transform.position);
		}
		else
		{
			// adjust to reference res and scale
			RectTransform canvasRectTransform = MenuUIManager.Instance.GetComponent<RectTransform>();
			// A UI target's screen point is divided by the canvas size times its scale to give a
			// viewport fraction: x 960 on a 1920-wide canvas at scale 1 gives 0.5. Its z is 0,
			// which Init replaces later.
			actualTarget = RectTransformUtility.WorldToScreenPoint(null, targetObj.transform.position);
			actualTarget.x = actualTarget.x/(canvasRectTransform.rect.width*canvasRectTransform.localScale.x);
			actualTarget.y = actualTarget.y/(canvasRectTransform.rect.height*canvasRectTransform.localScale.y);
		}
		
		return UICamera.Instance.GetComponent<Camera>().ViewportToWorldPoint(actualTarget);
	}
	
	public virtual void EnableTrailVFX()
	{
		if (trailParticlePrefab!=null)
		{
			Transform prefabInstance = FxPool.SpawnWithParent(trailParticlePrefab.transform, transform);
			trailVfx = prefabInstance.GetComponent<VfxManager>();
			trailVfx.StartFx(0, transform, FxPool);
			trailVfx.MoveToUICamera(false, false);
		}
	}
	
	public virtual void DisableTrailVFX()
	{
		if (trailVfx!=null)
		{
			trailVfx.EndFx(false);
			trailVfx.transform.parent = trailVfx.transform.parent.parent;
			trailVfx = null;
		}
	}
	
	protected void Update()
	{
		splinePerc += splineSpeed*Time.deltaTime;
		if (splinePerc > 1)
		{
			splinePerc = 1;
		}

		// Squaring eases the motion in: halfway through the travel time, the drop is a quarter of
		// the way along the spline by length.
		float easedPerc = splinePerc*splinePerc;

		splineProgress = easedPerc;
		transform.position = spline.InterpolateByLen(splineProgress);

		Vector3 targetPos = destinationPos;
		Vector3 tempPos = transform.position;
		// The distance is checked with z matched, within 0.1 units. Either that or reaching the
		// end snaps the drop to the destination and picks it up.
		targetPos.z = tempPos.z;
		float distSqr = (targetPos-transform.position).sqrMagnitude;
	
		if (splinePerc==1 || distSqr <= 0.1f*0.1f)
		{
			transform.position = targetPos;
			PickUp();
		}
	}
	
	public void PickUp()
	{
		// The item is granted first. Despawning then goes to the Spawnable's factory; if there is
		// none, to LootManager.Despawn when no pool was passed to Init; otherwise to that pool.
		GrantLoot();
		DisableTrailVFX();
		
		if (impactEffectPrefab!=null)
		{
			Transform prefabInstance = FxPool.Spawn(impactEffectPrefab.transform, transform.position, transform.rotation);
			VfxManager vfx = prefabInstance.GetComponent<VfxManager>();
			vfx.StartFx(0, transform, FxPool);
			vfx.MoveToUICamera(false, true);
		}
		
		Spawnable spawnable = GetComponent<Spawnable>();
		if (spawnable!=null && spawnable.Factory!=null)
		{
			spawnable.DelayedDestroy();
		}
		else if (myParentPool==null)
		{
			LootManager.Instance.Despawn(transform);
		}
		else
		{
			myParentPool.Despawn(transform);
		}
		
		// Both HUD anchors are optional and are notified only if present.
		if (LootChestAnchor.Instance!=null)
		{
			LootChestAnchor.Instance.LootAcquired();
		}

		if (GoldAnchor.Instance!=null)
		{
			GoldAnchor.Instance.LootAcquired();
		}
	}
	
	protected virtual bool FindPlayer()
	{
		var team = GameManager.Instance.GetEntitiesOnTeam(Team.PLAYER);
		if (team!=null)
		{
			foreach (var entity in team)
			{
				var player = entity as PlayerController;
				if (player!=null)
				{
					playerTarget = player;
					break;
				}
			}
		}	
		
		// Returns false only when no player is found now and none was found before.
		return playerTarget!=null;
	}
	
	protected virtual void GrantLoot()
	{
		if (playerTarget==null)
		{
			FindPlayer();
		}

		// Nothing is granted when the item id is unknown or no player exists.
		if (Item!=null && playerTarget!=null)
		{
			LootManager.Instance.CreateItem(Item, playerTarget.gameObject);
		}
	}
}

/// <summary>
/// Loads the recipe, loot table and loot chest tables at start, and keeps the loot of the current
/// mission: the results rolled (SavedLoot) and the rolls the server replays when the mission is
/// complete (ServerLootRecord). One lives in each scene: it is made on first use and goes with the
/// scene, so every mission starts with no loot.
/// </summary>
public class LootManager : MonoBehaviour
{
	/// <summary>
	/// One roll of a loot table, as sent with UpdateMissionStatus: the server rolls tableId again
	/// with the same combo count.
	/// </summary>
	public class SavedLootRecord
	{
		public int tableId;
		public int comboCount;

		public SavedLootRecord(int tableId, int comboCount)
		{
			this.tableId = tableId;
			this.comboCount = comboCount;
		}
	}

	public const string RECIPE_TABLE_FILE = "RecipeDb.csv";
	public const string LOOT_TABLE_FILE = "LootTableDb.csv";
	public const string LOOT_CHEST_TABLE_FILE = "LootChestDb.csv";

	protected static LootManager instance;

	public static LootManager Instance
	{
		get
		{
			if (instance == null)
			{
				// AddComponent runs Awake at once, and Awake stores the new component as instance.
				instance = new GameObject("LootManager").AddComponent<LootManager>();
			}
			return instance;
		}
	}

	public List<LootTable.LootResult> SavedLoot = new List<LootTable.LootResult>();
	public List<SavedLootRecord> ServerLootRecord = new List<SavedLootRecord>();

	/// <summary>
	/// Bot levels added by endless checkpoints; used as the level modifier of loot rolls.
	/// </summary>
	protected int endlessBotLevel;

	/// <summary>
	/// The saved loot as stat items, one entry per unit (a result of 3 gives three entries), so
	/// lists that stack equal items show the counts. Items the inventory does not know are left out.
	/// </summary>
	public List<StatItemJaltaria> SavedLootAsStatItems
	{
		get
		{
			List<StatItemJaltaria> items = new List<StatItemJaltaria>();
			foreach (LootTable.LootResult result in SavedLoot)
			{
				StatItemJaltaria item = InventoryManager.GetItemById(result.itemId);
				if (item != null)
				{
					for (int i = 0; i < result.count; i++)
					{
						items.Add(item);
					}
				}
			}
			return items;
		}
	}

	protected void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	protected void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void AdvanceEndlessLevelBotLevel(int levels)
	{
		endlessBotLevel += levels;
	}

	/// <summary>
	/// Rolls the named loot table with the combo count as bonus, keeps the results and the roll for
	/// the server, and returns the results (for drops to show). An unknown table gives nothing and
	/// records nothing.
	/// </summary>
	public List<LootTable.LootResult> RollLoot(string lootTableName, int comboCount)
	{
		int tableId = -1;
		// -1 stands for no table. Names are looked up only when the hash dictionary is loaded and
		// the name is not empty, and a negative id from the lookup is treated the same way.
		if (LootTable.masterLootTableDictByHash != null && !string.IsNullOrEmpty(lootTableName))
		{
			tableId = LootTable.GetLootTableIdByName(lootTableName);
		}
		if (tableId < 0)
		{
			return new List<LootTable.LootResult>();
		}

		List<LootTable.LootResult> results = LootTable.RollLootTable(tableId, comboCount, endlessBotLevel);
		// The roll is recorded with its table id and combo count, and its results are appended to
		// SavedLoot, before the same list is returned.
		ServerLootRecord.Add(new SavedLootRecord(tableId, comboCount));
		SavedLoot.AddRange(results);
		return results;
	}

	/// <summary>
	/// A drop has reached the target: an item with a prefab gets it spawned on the target (loaded
	/// first when needed). Items without a prefab have nothing to show.
	/// </summary>
	public void CreateItem(LootItem item, GameObject target)
	{
		if (item == null || target == null || string.IsNullOrEmpty(item.prefab))
		{
			return;
		}
		StartCoroutine(CreateItemWhenLoaded(item, target));
	}

	protected IEnumerator CreateItemWhenLoaded(LootItem item, GameObject target)
	{
		if (item.prefabObj == null)
		{
			// A missing prefab object is loaded and waited for first.
			item.LoadResource();
			yield return StartCoroutine(item.WaitForResource());
		}

		// Both are checked again after the wait, because loading may fail or the target may be
		// destroyed in the meantime.
		if (item.prefabObj != null && target != null)
		{
			GameObject spawned = (GameObject)Instantiate(item.prefabObj);
			// The spawned object is parented to the target at its origin, with no local rotation.
			spawned.transform.parent = target.transform;
			spawned.transform.localPosition = Vector3.zero;
			spawned.transform.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// For drops that came from no pool.
	/// </summary>
	public void Despawn(Transform drop)
	{
		if (drop != null)
		{
			Destroy(drop.gameObject);
		}
	}

	public static void LoadRecipes()
	{
		string recipeTable = StaticDataManager.LoadDataFile(RECIPE_TABLE_FILE);
		if (recipeTable != null)
		{
			LoadRecipesFromString(recipeTable);
		}
		else
		{
			// Removing before adding keeps at most one pending subscription if this is called
			// again before the data is ready.
			StaticDataManager.OnDataReady -= LoadRecipesCallback;
			StaticDataManager.OnDataReady += LoadRecipesCallback;
		}
	}

	public static void LoadRecipesCallback()
	{
		// The callback unsubscribes before loading, so it runs once. If the file is still missing,
		// nothing is loaded and it does not subscribe again.
		StaticDataManager.OnDataReady -= LoadRecipesCallback;

		string recipeTable = StaticDataManager.LoadDataFile(RECIPE_TABLE_FILE);
		if (recipeTable != null)
		{
			LoadRecipesFromString(recipeTable);
		}
	}

	public static void LoadRecipesFromString(string recipeTable)
	{
		Crafter.CreateRecipes(new RecipeReader(recipeTable));
		// Crafter's cache is cleared after the recipes change, and then RecipeDb is marked loaded.
		Crafter.ClearCanCraftResursiveCache();
		StaticDataManager.SetDataLoadedFlag("RecipeDb", true);
	}

	/// <summary>
	/// Loads the loot tables first, because chests name the tables they drop from.
	/// </summary>
	public static void LoadLootChests()
	{
		string lootTables = StaticDataManager.LoadDataFile(LOOT_TABLE_FILE);
		string lootChests = StaticDataManager.LoadDataFile(LOOT_CHEST_TABLE_FILE);
		// Both files are needed. If either one is missing, loading waits for OnDataReady.
		if (lootTables != null && lootChests != null)
		{
			LoadLootChestsFromString(lootTables, lootChests);
		}
		else
		{
			StaticDataManager.OnDataReady -= LoadLootChestsCallback;
			StaticDataManager.OnDataReady += LoadLootChestsCallback;
		}
	}

	public static void LoadLootChestsCallback()
	{
		// Same one-shot pattern as LoadRecipesCallback.
		StaticDataManager.OnDataReady -= LoadLootChestsCallback;

		string lootTables = StaticDataManager.LoadDataFile(LOOT_TABLE_FILE);
		string lootChests = StaticDataManager.LoadDataFile(LOOT_CHEST_TABLE_FILE);
		if (lootTables != null && lootChests != null)
		{
			LoadLootChestsFromString(lootTables, lootChests);
		}
	}

	public static void LoadLootChestsFromString(string lootTables, string lootChests)
	{
		// Each loaded flag is set right after its table is built, with the tables built before the
		// chests.
		LootTable.CreateLootTables(new LootReader(lootTables));
		StaticDataManager.SetDataLoadedFlag("LootTableDb", true);

		LootChest.CreateLootChests(new LootChestReader(lootChests));
		StaticDataManager.SetDataLoadedFlag("LootChestDb", true);
	}
}
