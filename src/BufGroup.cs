using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of bufs (the BufBase components on this object) that are applied together when the
/// group's event happens. A BufManager above it makes one BufGroupInstance per group, which hooks
/// the event and applies the group to its targets through their stat's stackers.
/// </summary>
public class BufGroup : MonoBehaviour
{
	/// <summary>
	/// What makes the group apply. Stored by name.
	/// </summary>
	public enum EventType
	{
		EQUIPPED,
		EQUIPPED_NO_DMG,
		AURA,
		MISSFIRE,
		INTERRUPT,
		INTERRUPT_CHARGE_UP,
		INTERRUPT_FIRING,
		CHARGING,
		FULLY_CHARGED,
		FIRING,
		PER_SHOT,
		EXITING,
		COOLDOWN,
		ON_TARGET_HIT,
		ON_TARGET_NON_LETHAL_HIT,
		ON_TARGET_DAMAGE,
		ON_TARGET_NON_LETHAL_DAMAGE,
		ON_TARGET_BLOCKED,
		ON_TARGET_KILLED,
		ON_SELF_HIT,
		ON_SELF_DAMAGE,
		ON_SELF_BLOCKED,
		ON_SELF_KILLED,
		ON_TARGET_ENTER_VOLUME,
		ON_TARGET_EXIT_VOLUME,
		WHILE_TARGET_IN_VOLUME,
		ON_POSTURE_CHANGED,
		DURING_POSTURE,
		ON_PHASE_CHANGED,
		DURING_PHASE,
		DURING_PHASE_AND_POSTURE,
	}

	/// <summary>
	/// How the bufs of one category on one stat combine (BufStacker).
	/// </summary>
	public enum ApplicationType
	{
		STRONGEST,
		REFRESH,
		NEWEST,
		OLDEST,
		ONE_STACK,
		ONE_STACK_PER,
	}

	public enum CleanupType
	{
		NONE,
		ON_DEATH,
	}

	/// <summary>
	/// Chooses which bufs ToJSON writes; null writes them all.
	/// </summary>
	public delegate bool BufSerializeFilter(BufBase buf);

	/// <summary>
	/// A named stacking category. Creating one registers it by name, so groups find it by the
	/// name they store.
	/// </summary>
	public class BufCategory
	{
		private static Dictionary<string, BufCategory> categories = new Dictionary<string, BufCategory>();

		public int hash;
		public ApplicationType appType;
		/// <summary>
		/// Active bufs at most for the ONE_STACK types; 0 is no limit.
		/// </summary>
		public int maxStack;

		public BufCategory(string _name, ApplicationType _appType, int _maxStack = 0)
		{
			hash = _name.GetHashCode();
			appType = _appType;
			maxStack = _maxStack;
			categories[_name] = this;
		}

		public static BufCategory Find(string categoryName)
		{
			BufCategory category = null;
			if (categoryName != null)
			{
				categories.TryGetValue(categoryName, out category);
			}
			return category;
		}
	}

	protected static ComponentFactory<BufGroup> factory;
	public static ComponentFactory<BufGroup> Factory
	{
		get
		{
			if (factory == null)
			{
				factory = new ComponentFactory<BufGroup>();
				factory.RegisterComponentType<BufGroup>(true);
				factory.RegisterComponentType<BufGroupJaltaria>(true);
				factory.RegisterComponentType<BufGroupTriggered>(true);
			}
			return factory;
		}
	}

	public EventType eventType = EventType.EQUIPPED;
	public StatBase.TargetType requiredTargetType = StatBase.TargetType.DEFAULT;
	/// <summary>
	/// Seconds the bufs stay applied; 0 or less means for as long as the event lasts.
	/// </summary>
	public float duration = 0.0f;
	/// <summary>
	/// With a duration, the bufs are applied in steps this far apart; 0 applies them at once.
	/// </summary>
	public float applicationInterval = 0.0f;
	public float timeForNoDamageEffects = 0.0f;
	public float chanceToApply = 1.0f;
	public float strength = 0.0f;
	public CleanupType cleanupType = CleanupType.NONE;
	/// <summary>
	/// Whether the bufs change the weapon's stats rather than a character's.
	/// </summary>
	public bool usesWeaponStats = false;
	public string bufCategoryName = string.Empty;
	public string specialBufCategoryConditionsName = string.Empty;

	/// <summary>
	/// Class of the instance component CreateInstance adds, registered on BufGroupInstance.Factory.
	/// </summary>
	[HideInInspector]
	public string instanceClassName = "BufGroupInstance";

	[NonSerialized] public BufCategory bufCategory;
	[NonSerialized] public BufCategory specialBufCategoryConditions;

	public bool IsBufGroupEnabled { get; set; } = true;

	protected BufBase[] Bufs
	{
		get { return GetComponents<BufBase>(); }
	}

	public bool UsesWeaponStats()
	{
		return usesWeaponStats;
	}

	/// <summary>
	/// A weapon group goes on weapon stats, any other group on character stats.
	/// </summary>
	public bool IsCorrectStatType(StatBase stat)
	{
		return usesWeaponStats ? stat is StatWeapon : stat is StatCharacter;
	}

	/// <summary>
	/// Looks the category names up. A group without a known category gets a category of its own,
	/// named after it, in which every buf stays active.
	/// </summary>
	public void VerifyBufCategory()
	{
		BufCategories.CreateBufCategories();
		bufCategory = BufCategory.Find(bufCategoryName);
		if (bufCategory == null)
		{
			string ownName = "BufGroup:" + name;
			bufCategory = BufCategory.Find(ownName);
			if (bufCategory == null)
			{
				bufCategory = new BufCategory(ownName, ApplicationType.ONE_STACK_PER, 0);
			}
		}
		specialBufCategoryConditions = BufCategory.Find(specialBufCategoryConditionsName);
	}

	public void SetOwner(StatCharacter owner)
	{
		foreach (BufBase buf in Bufs)
		{
			buf.SetOwner(owner);
		}
	}

	/// <summary>
	/// One state per buf, in the order of GetComponents, for the calls below.
	/// </summary>
	public BufBase.BufBaseState[] GetInitialState(StatBase stats, Component activator)
	{
		BufBase[] bufs = Bufs;
		BufBase.BufBaseState[] states = new BufBase.BufBaseState[bufs.Length];
		for (int i = 0; i < bufs.Length; i++)
		{
			states[i] = bufs[i].GetInitialState(stats, activator);
		}
		return states;
	}

	public void ActivateBufGroup(BufBase.BufBaseState[] states, bool everApplied)
	{
		BufBase[] bufs = Bufs;
		for (int i = 0; i < bufs.Length; i++)
		{
			bufs[i].Apply(GetState(states, i), everApplied);
		}
	}

	public void IncrementalActivateBufGroup(BufBase.BufBaseState[] states, float percentNow, float percentPrev)
	{
		BufBase[] bufs = Bufs;
		for (int i = 0; i < bufs.Length; i++)
		{
			bufs[i].ApplyInterval(GetState(states, i), percentNow, percentPrev);
		}
	}

	public void DeactivateBufGroup(BufBase.BufBaseState[] states, float percent, bool final)
	{
		BufBase[] bufs = Bufs;
		for (int i = 0; i < bufs.Length; i++)
		{
			bufs[i].Remove(GetState(states, i), percent, final);
		}
	}

	private static BufBase.BufBaseState GetState(BufBase.BufBaseState[] states, int index)
	{
		return (states != null && index < states.Length) ? states[index] : null;
	}

	public virtual BufGroupInstance CreateInstance(StatBase stats, WeaponBase weapon)
	{
		VerifyBufCategory();

		BufGroupInstance instance = BufGroupInstance.Factory.AddComponent(instanceClassName, stats.gameObject, false);
		instance.InitializeBufGroupInstance(this, stats, weapon);

		return instance;
	}

	public virtual JSONObject ToJSON(BufSerializeFilter filterCallback)
	{
		Factory.ValidateComponentTypeRegistered(GetType());
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("className", GetType().Name);
		json.AddField("name", name);
		json.AddField("eventType", eventType.ToString());
		json.AddField("requiredTargetType", requiredTargetType.ToString());
		json.AddField("duration", duration);
		json.AddField("applicationInterval", applicationInterval);
		json.AddField("timeForNoDamageEffects", timeForNoDamageEffects);
		json.AddField("chanceToApply", chanceToApply);
		json.AddField("strength", strength);
		json.AddField("cleanupType", cleanupType.ToString());
		json.AddField("usesWeaponStats", usesWeaponStats);
		json.AddField("bufCategory", bufCategoryName);
		json.AddField("specialBufCategoryConditions", specialBufCategoryConditionsName);

		JSONObject bufs = new JSONObject(JSONObject.Type.ARRAY);
		foreach (BufBase buf in Bufs)
		{
			if (filterCallback == null || filterCallback(buf))
			{
				bufs.Add(buf.ToJSON());
			}
		}
		json.AddField("bufs", bufs);
		return json;
	}

	/// <summary>
	/// Keys that are missing keep the current values. Each entry of "bufs" adds a buf component
	/// to this object.
	/// </summary>
	public virtual void ApplyJSON(JSONObject jsonBufGroup, bool fetchingStats = false)
	{
		for (int i = 0; i < jsonBufGroup.list.Count; i++)
		{
			string key = jsonBufGroup.keys[i];
			JSONObject val = jsonBufGroup.list[i];
			switch (key)
			{
				case "eventType":
					eventType = StatBase.ConvertStringToEnumType<EventType>(val.str, eventType);
					break;
				case "requiredTargetType":
					requiredTargetType = StatBase.ConvertStringToEnumType<StatBase.TargetType>(val.str, requiredTargetType);
					break;
				case "duration":
					duration = val.f;
					break;
				case "applicationInterval":
					applicationInterval = val.f;
					break;
				case "timeForNoDamageEffects":
					timeForNoDamageEffects = val.f;
					break;
				case "chanceToApply":
					chanceToApply = val.f;
					break;
				case "strength":
					strength = val.f;
					break;
				case "cleanupType":
					cleanupType = StatBase.ConvertStringToEnumType<CleanupType>(val.str, cleanupType);
					break;
				case "usesWeaponStats":
					usesWeaponStats = val.b;
					break;
				case "bufCategory":
					bufCategoryName = val.str;
					break;
				case "specialBufCategoryConditions":
					specialBufCategoryConditionsName = val.str;
					break;
				case "bufs":
					if (val.type == JSONObject.Type.ARRAY)
					{
						foreach (JSONObject bufJson in val.list)
						{
							BufBase.FromJSON(gameObject, bufJson, fetchingStats);
						}
					}
					break;
			}
		}
	}

	/// <summary>
	/// Makes a child of parent named after the group ("name", else the class name), adds the group
	/// class named by "className" and fills it. Returns null without a known className.
	/// </summary>
	public static BufGroup FromJSON(JSONObject jsonBufGroup, GameObject parent, bool fetchingStats)
	{
		JSONObject className = JsonUtils.FindKeyInJSON(jsonBufGroup, "className", JSONObject.Type.STRING);
		if (!className || !Factory.ValidateComponentTypeRegistered(className.str))
		{
			return null;
		}
		JSONObject nameField = JsonUtils.FindKeyInJSON(jsonBufGroup, "name", JSONObject.Type.STRING);
		GameObject groupObject = new GameObject(nameField ? nameField.str : className.str);
		groupObject.transform.parent = parent.transform;

		BufGroup group = Factory.AddComponent(className.str, groupObject, fetchingStats);
		if (group == null)
		{
			UnityEngine.Object.Destroy(groupObject);
			return null;
		}
		group.ApplyJSON(jsonBufGroup, fetchingStats);
		return group;
	}
}
