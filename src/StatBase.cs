/*
 * Holds a component's named numeric stats in a dictionary keyed by each name's hash, and builds,
 * loads and looks them up. Awake allocates the dictionary, lets subclasses add entries through
 * AddStatEntries and CacheStats, and then fills values from the serialized base and per-level
 * lists. The static FromJSON picks the concrete subclass through the factory, and the instance
 * FromJSON sets level and values from a JSON object. Strict values are computed from base * (1 +
 * mod) + add, while transient values store the result and recover the base when mod changes. Range
 * values clamp what they report, and with-max values clamp to another int stat and recheck when it
 * changes.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public abstract class StatBase : MonoBehaviour, ISerializationCallbackReceiver {
	/// <summary>
	/// One serialized int stat: the stat's name hash, its base value, and the amount added per
	/// level, so level L gives intValue + L * intPerLevel.
	/// </summary>
	[Serializable]
	public struct SerializableIntStat {
		public SerializableIntStat(int h, int v, int p) { hash = h; intValue = v; intPerLevel = p; }
		public int hash;
		public int intValue;
		public int intPerLevel;
	}
	/// <summary>
	/// Float counterpart of SerializableIntStat, with the same base plus per-level formula.
	/// </summary>
	[Serializable]
	public struct SerializableFloatStat {
		public SerializableFloatStat(int h, float v, float p) { hash = h; floatValue = v; floatPerLevel = p; }
		public int hash;
		public float floatValue;
		public float floatPerLevel;
	}

	/////////////////////////////////////////////////////////////
	
	protected static ComponentFactory<StatBase>		factory;
		
	/// <summary>
	/// Used as the multiplier for the per-level part of every serialized or JSON stat value.
	/// </summary>
	public int level;

	/// <summary>
	/// These lists are what the engine serializes; SetDefaultValues turns them into live values,
	/// since the dictionary itself is not serialized.
	/// </summary>
	[HideInInspector] public List<SerializableIntStat>		statIntSerializable;
	[HideInInspector] public List<SerializableFloatStat>	statFloatSerializable;
	
	/// <summary>
	/// Null until AllocateStats runs; IsReady and the lazy Awake call in GetStatValue both test for
	/// that.
	/// </summary>
	private Dictionary<int, StatValue>		statDict;

	/// <summary>
	/// Built on first access, registering the six concrete stat classes that the static FromJSON
	/// can create by class name.
	/// </summary>
	public static ComponentFactory<StatBase> Factory {
		get {
			if (factory == null) {
				factory = new ComponentFactory<StatBase>();
				factory.RegisterComponentType<StatCharacter>(true);
				factory.RegisterComponentType<StatCharacterJaltaria>(true);
				factory.RegisterComponentType<StatItem>(true);
				factory.RegisterComponentType<StatItemJaltaria>(true);
				factory.RegisterComponentType<StatWeapon>(true);
				factory.RegisterComponentType<StatWeaponJaltaria>(true);
			}
			return factory;
		}
	}

	/// <summary>
	/// One stacker per buff category hash, created on demand by GetAppliedBufGroupInstance.
	/// </summary>
	[HideInInspector] public Dictionary<int, BufStacker> bufStacks = new Dictionary<int, BufStacker>();

	/////////////////////////////////////////////////////////////
	
	////////////////////////////////////////////////////////
	///////////old jupiter data to Serializable data 
	protected void ConvertOldStorageArrays(StatBase.StatInfo[] entries, int[] intStorage, float[] floatStorage) {
		// Separate counters are kept because ints and floats are packed into their own arrays in
		// entry order, e.g. entries [int A, float B, int C] read A from intStorage[0], B from
		// floatStorage[0] and C from intStorage[1].
		int int_idx = 0;
		int float_idx = 0;
		for (int i=0; i<entries.Length; ++i) {
			StatInfo info = entries[i];
			if (info.type == TypeCode.Int32) {
				// A short or null array leaves later entries unset, but the counter still advances
				// so the remaining positions stay aligned.
				if (intStorage != null && intStorage.Length > int_idx) {
					// Zero values are skipped, so those stats keep their default, and per-level
					// growth is always set to 0.
					if (intStorage[int_idx] != 0) 
						statIntSerializable.Add(new SerializableIntStat(info.hash, intStorage[int_idx], 0));
				}
				int_idx++;
			} else if (info.type == TypeCode.Single) {
				if (floatStorage != null && floatStorage.Length > float_idx) {
					if (floatStorage[float_idx] != 0.0f)
						statFloatSerializable.Add(new SerializableFloatStat(info.hash, floatStorage[float_idx], 0.0f));
				}
				float_idx++;
			} 
		}
	}
	
	
	/// dictionary to list //// 
	public void OnBeforeSerialize() {
	}
	/// list to dictionary ///
	public void OnAfterDeserialize()
	{
		// The lists are created here if the engine left them null, so ConvertForward and
		// SetDefaultValues can rely on them existing.
		if (statIntSerializable == null) statIntSerializable = new List<SerializableIntStat>();
		if (statFloatSerializable == null) statFloatSerializable = new List<SerializableFloatStat>();
		
		ConvertForward();
	}
	/// <summary>
	/// Subclasses implement this; it runs after every deserialization, once both lists are
	/// non-null.
	/// </summary>
	protected abstract void ConvertForward();
	////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////

	// serializing and deserializing to/from JSON files for game stat storage
	public virtual void FromJSON(JSONObject statJSON, bool skipLevel = false) {
		JSONObject statsData = null;
		// Only level is read in this pass and stats is kept for later, so the per-level math below
		// uses the new level whatever the key order in the file.
		for (int i = 0; i < statJSON.list.Count; i++) {
			string key = statJSON.keys[i];
			JSONObject obj = statJSON.list[i];
			if ("stats" == key) {
				statsData = obj;
			} else if (!skipLevel && "level" == key) {
				// The cast truncates toward zero, so 3.7 becomes 3.
				level = (int)(obj.n+Mathf.Epsilon);
			}
		}

		// Subclasses get the whole object for fields outside "stats"; this runs before the stat
		// values are set.
		ReadNonStatFieldsFromJSON(statJSON);

		// handle the stats object, if it exists.
		if (statsData != null) {
			List<StatIntValueWithMax> maxStats = new List<StatIntValueWithMax>();
			// each entry is an array with a minimum of two entries (base value and per-level value)
			for (int i=0; i < statsData.list.Count; i++) {
				string statName = statsData.keys[i];
				JSONObject statValue = statsData.list[i];
				// Names are hashed the same way StatInfo builds its hash, so a JSON key must match
				// a stat name exactly to be found.
				StatBase.StatValue entry = GetStatValue(statName.GetHashCode());
				// Unknown names, non-array values and arrays with fewer than two numbers are
				// ignored, and any array entries beyond the second are unused.
				if (entry != null && statValue.type == JSONObject.Type.ARRAY && statValue.list.Count >= 2) {
					StatFloatValue asFloat = entry.GetAsFloat();
					if (asFloat != null) {
						// Example: [10, 2] at level 3 gives 10 + 3 * 2 = 16.
						asFloat.Init((float)(statValue.list[0].n + level * statValue.list[1].n));
					} else {
						StatIntValue asInt = entry.GetAsInt();
						if (asInt != null) {
							asInt.Init((int)(statValue.list[0].n + level * statValue.list[1].n + Mathf.Epsilon));
							if (asInt is StatIntValueWithMax) {
								maxStats.Add(asInt as StatIntValueWithMax);
							}
						}
					}
				}
			}
			// Max-linked stats are filled to their max only after the loop, because their max stat
			// may be set later in the same object; this overrides any base given in the JSON for
			// them.
			for (int i=0; i < maxStats.Count; ++i) {
				maxStats[i].SetIntValue(maxStats[i].MaxValue.IntValue);
			}	
		}
	}

	// calls the FromJSON above, after it can figure out what class should be instantiated
	public static StatBase FromJSON(GameObject gameObj, JSONObject statJSON) {
		// Without a string "className" key nothing is added to the object and null is returned.
		JSONObject className = JsonUtils.FindKeyInJSON(statJSON, "className", JSONObject.Type.STRING);
		if (className) {
			StatBase component = Factory.AddComponent(className.str, gameObj, false);
			component.FromJSON(statJSON);
			return component;
		}
		return null;
	}

	public Dictionary<int, StatValue> StatDict { get { return statDict; } }

	/// <summary>
	/// The order matters: entries must exist before CacheStats and before Init applies the
	/// serialized values to them.
	/// </summary>
	protected virtual void Awake() {
		AllocateStats();
		InitStats();
		CacheStats();
		Init();
	}

	/// <summary>
	/// A negative statLevel keeps the current level; either way every serialized value is reapplied
	/// at that level.
	/// </summary>
	public virtual void Init(int statLevel = -1)
	{
		if(statLevel >= 0)
		{
			level = statLevel;
		}

		SetDefaultValues();
	}
	
	public void AllocateStats() {
		statDict = new Dictionary<int, StatValue>();
	}

	public virtual void InitStats() {
		//// InitStats override functions are called more than once!
	}

	/// <summary>
	/// True once AllocateStats has run, even if no entries were added yet.
	/// </summary>
	public bool IsReady() {
		return (statDict != null);
	}

	public virtual void CacheStats() {
		// any additional caching that needs to be done beyond StatBase class.
	}
	
	public void AddStatEntries(StatInfo[] statEntries) {
		if (statEntries != null) {
			// create the specific type of StatValue for the given StatInfo
			for (int i = 0; i < statEntries.Length; ++i) {
				StatInfo info = statEntries[i];
				// The dictionary is passed so a with-max entry can find its max stat, which
				// therefore must appear earlier in the array or an earlier call.
				AddEntry(info, info.CreateStatValue(statDict));
			}
		}
	}
	
	public void AddEntry(StatInfo label, StatValue stat) {
		// A duplicate hash is logged, but the new value still replaces the old entry.
		if (statDict.ContainsKey(label.hash)) {
			Debug.LogError(string.Format("{0} class is attempting to re-use a hash value on {1}", stat.Type.ToString(), name), gameObject);
		}
		statDict[label.hash] = stat;
	}
	
	/// <summary>
	/// Floats are applied before ints; hashes missing from the dictionary or of the other type are
	/// skipped, e.g. int 5 with 2 per level at level 4 becomes 13.
	/// </summary>
	public void SetDefaultValues() {
		// if the JSON file wrote array-based stat defaults, they are now stored in the save file.
		// once that happens, this method is called and we can populate the stat value dictionaries from those data structures.
		if (statFloatSerializable != null) {
			foreach (var floatLevel in statFloatSerializable) {
				StatFloatValue floatStat = GetStatValue(floatLevel.hash) as StatFloatValue;
				if (floatStat != null) {
					floatStat.Init(floatLevel.floatValue + level * floatLevel.floatPerLevel);
				}
			}	
		}
		if (statIntSerializable != null) {
			foreach (var intLevel in statIntSerializable) {
				StatIntValue intStat = GetStatValue(intLevel.hash) as StatIntValue;
				if (intStat != null) {
					intStat.Init(intLevel.intValue + level * intLevel.intPerLevel);
				}
			}	
		}
	}

	/// <summary>
	/// A lookup before Awake runs the whole initialization first; an unknown hash returns null.
	/// </summary>
	public StatValue GetStatValue(int hashCode) {
		if (statDict == null)
			Awake();
		StatValue resultValue = null;
		statDict.TryGetValue(hashCode, out resultValue);
		return resultValue;
	}
	
	public StatValue GetStatValue(string label) {
		return GetStatValue(label.GetHashCode());
	}

	public StatValue GetStatValue(StatInfo label) {
		return GetStatValue(label.hash);
	}

	public StatFloatValue GetFloatStatValue(StatInfo label) {
		StatValue result = GetStatValue(label.hash);
		return result != null ? result.GetAsFloat() : null;
	}

	/// <summary>
	/// Returns null both for a missing stat and for one that is a float.
	/// </summary>
	public StatIntValue GetIntStatValue(StatInfo label) {
		StatValue result = GetStatValue(label.hash);
		return result != null ? result.GetAsInt() : null;
	}

	public static void GetStatListByClassAsList(List<StatInfo[]> ListOfEntryLists) {
		// catch-all function that should be declared in derived stat classes
	}

	/// <summary>
	/// The first pass accepts a fully qualified name; the fallback scans only this class's assembly
	/// and returns the first non-abstract subclass whose simple name matches, or null.
	/// </summary>
	public static System.Type FindStatClassByShortName(string name) {
		Type type = Type.GetType(name);           // get the name as passed in (will work if name is the fully-qualified type name)
		if (type != null)
			return type;
		
		// Try to determine if shortname is a simple form of ANY type. If so, two or more types will have the same name, and
		// Type.GetType() will fail with the same name if just the assembly is removed. Without this step, you would only
		// be able to find type from THIS assembly that are derived from StateBase.
		//
		Type baseType = typeof(StatBase);
		Assembly baseAssembly = baseType.Assembly;
		foreach (Type aType in baseAssembly.GetTypes()) {
			if (aType.IsSubclassOf(baseType) && 
				!aType.IsAbstract &&
				name == aType.Name)
				return aType;
		}
		
		return null;
	}

	public AppliedBufGroupInstance GetAppliedBufGroupInstance(BufGroupInstance bgi) {
		BufStacker stacker = null;
		// A buff group with special category conditions is accepted only if a stacker for that
		// condition already exists; no stacker is created for it here.
		if (bgi.BufGroup.specialBufCategoryConditions != null &&
			!bufStacks.TryGetValue(bgi.BufGroup.specialBufCategoryConditions.hash, out stacker)) {
			return null;
		}
		BufGroup.BufCategory category = bgi.BufGroup.bufCategory;
		// The group's own category stacker is created on first use, then the buff is attached
		// through it.
		if (!bufStacks.TryGetValue(category.hash, out stacker)) {
			stacker = new BufStacker(category);
			bufStacks[category.hash] = stacker;
		}
		return stacker.AttachBuf(bgi, this);
	}

	public void RemoveAllBufs() {
		// The array is taken before any cancel, so the loop walks the components present at the
		// start.
		AppliedBufGroupInstance[] applied = GetComponents<AppliedBufGroupInstance>();
		foreach (AppliedBufGroupInstance buf in applied) {
			buf.CancelBuf();
		}
	}

	public void RemoveAllBufsByCleanupType(BufGroup.CleanupType type) {
		AppliedBufGroupInstance[] applied = GetComponents<AppliedBufGroupInstance>();
		foreach (AppliedBufGroupInstance buf in applied) {
			if (buf.bufGroupInstance.BufGroup.cleanupType == type) {
				buf.CancelBuf();
			}
		}
	}
	
	
	/// <summary>
	/// Describes one stat: its name, the name hash used as the dictionary key, its type and its
	/// default.
	/// </summary>
	public class StatInfo {		
		public StatInfo(string _name, TypeCode _type, bool _isTransient = false, float _defaultValue = 0.0f) {
			name = _name;
			type = _type;
			hash = name.GetHashCode();
			isTransient = _isTransient;
			defaultValue = _defaultValue;
		}
		
		public string		name;		// name of the stat
		public int			hash;		// cached hash value of the name, for use in dictionary lookups
		public TypeCode		type;		// data type (currently Int32 or Single)

		public bool			isTransient;// if true, the value of the stat should not persist between sessions (editor objects are transient)
		public float		defaultValue;
		
		/// <summary>
		/// The concrete value class is chosen by type and transience; any type other than Int32 or
		/// Single logs an error and yields null.
		/// </summary>
		public virtual StatValue CreateStatValue(Dictionary<int, StatValue> statDict) {
			if (type == TypeCode.Int32) {
				if (isTransient) { // not saved between sessions;
					StatIntValueTransient val = new StatIntValueTransient();
					// The float default is truncated for int stats, e.g. 2.9 becomes 2.
					val.Init((int)defaultValue);
					return val;
				} else {
					StatIntValueStrict val = new StatIntValueStrict();
					val.Init((int)defaultValue);
					return val;
				}
			} else if (type == TypeCode.Single) {
				if (isTransient) { // not saved between sessions;
					StatFloatValueTransient val = new StatFloatValueTransient();
					val.Init(defaultValue);
					return val;
				} else {
					StatFloatValueStrict val = new StatFloatValueStrict();
					val.Init(defaultValue);
					return val;
				}
			} else {
				Debug.LogError("Unsupported type in StatLabel: " + type.ToString());
				return null;
			}		
		}
	}

	public class StatInfoWithRange : StatInfo {
		public StatInfoWithRange(string _name, TypeCode _type, float _value1, float _value2 = 0.0f, float _defaultValue = 0.0f) 
			: base(_name, _type, false, _defaultValue) {
			// Example: (10) gives 0..10, while (5, 2) and (2, 5) both give 2..5.
			if (_value2 == 0.0f) {
				minValue = 0;
				maxValue = _value1;
			} else if (_value1 < _value2) {
				minValue = _value1;
				maxValue = _value2;
			} else {
				minValue = _value2;
				maxValue = _value1;
			}
		}
		
		public float	minValue;
		public float	maxValue;
		
		/// <summary>
		/// isTransient is ignored here; range values are strict values whose reported result is
		/// clamped.
		/// </summary>
		public override StatValue CreateStatValue(Dictionary<int, StatValue> statDict) {
			// editor stats are ALWAYS transient
			if (type == TypeCode.Int32) {
				StatIntValueRange val = new StatIntValueRange((int)minValue, (int)maxValue);
				val.Init((int)defaultValue);
				return val;
			} else if (type == TypeCode.Single) {
				StatFloatValueRange val = new StatFloatValueRange(minValue, maxValue);
				val.Init(defaultValue);
				return val;
			} else {
				Debug.LogError("Unsupported type in StatLabelWithRange: " + type.ToString());
				return null;
			}		
		}
	}

	public class StatInfoWithMax : StatInfo {
		public StatInfoWithMax(string _name, TypeCode _type, StatInfo _maxValue)
			: base(_name, _type) {
			maxValue = _maxValue;
		}
		
		public StatInfo		maxValue;
		
		/// <summary>
		/// Only Int32 is supported, and the max stat must already be in the dictionary as an int
		/// stat, otherwise an error is logged and null is returned.
		/// </summary>
		public override StatValue CreateStatValue(Dictionary<int, StatValue> statDict) {
			if (type == TypeCode.Int32) {
				StatValue maxStatValue = null;
				statDict.TryGetValue(maxValue.hash, out maxStatValue);
				if (maxStatValue == null) {
					Debug.LogError(
						string.Format("Creating {0} StatIntValueWithMax and can not find the max value {1}.", name, maxValue.name));
					return null;
				}
				StatIntValue maxStat = maxStatValue.GetAsInt();
				if (maxStat == null) {
					Debug.LogError(
						string.Format("Creating {0} StatIntValueWithMax and {1} value is the wrong type!", name, maxValue.name));
					return null;
				}
				
				StatIntValueWithMax val = new StatIntValueWithMax(maxStat);
				// The value starts at 0; FromJSON later raises it to the max.
				val.Init(0);
				return val;	
			} else {
				Debug.LogError("Unsupported type in StatLabelWithMax: " + type.ToString());
				return null;
			}
		}
	}


	/// <summary>
	/// Stat values. Everything below this point is something that will belong to StatBase instances.
	/// </summary>
	public enum TargetType
	{
		/// <summary>
		/// The values are bit sets of the mask constants below, e.g. SELF_AND_ENEMIES is 5 = 0x01 |
		/// 0x04.
		/// </summary>
		[XmlEnum]
		DEFAULT = 0,
		[XmlEnum]
		SELF = 1,
		[XmlEnum]
		FRIENDS = 2,
		[XmlEnum]
		SELF_AND_FRIENDS = 3,
		[XmlEnum]
		ENEMIES = 4,
		[XmlEnum]
		SELF_AND_ENEMIES = 5,
		[XmlEnum]
		FRIENDS_AND_ENEMIES = 6,
		[XmlEnum]
		SELF_FRIENDS_AND_ENEMIES = 7,
		[XmlEnum]
		ENEMY_TARGET = 8,
		[XmlEnum]
		SELF_AND_ENEMY_TARGET = 9,
		[XmlEnum]
		FRIENDS_AND_ENEMY_TARGET = 10,
		[XmlEnum]
		SELF_FRIENDS_AND_ENEMY_TARGET = 11,
		/// <summary>
		/// These aliases share values with earlier names, so parsing "OWNER" yields FRIENDS.
		/// </summary>
		ENEMIES_IN_ZONE = ENEMIES,
		OWNER = FRIENDS,
		PLAYERS = ENEMIES,
		TARGET_LIST = ENEMY_TARGET,
	};

	public const int TargetTypeMask_Self = 0x01;
	public const int TargetTypeMask_Friends = 0x02;
	public const int TargetTypeMask_Enemies = 0x04;
	public const int TargetTypeMask_EnemyTarget = 0x08;

	public static T ConvertStringToEnumType<T>(string text, T defaultVal) {
		// The name and value arrays line up by index, aliases included; matching is exact and
		// case-sensitive, and unknown text returns defaultVal.
		string[] names = Enum.GetNames(typeof(T));
		T[] values = Enum.GetValues(typeof(T)) as T[];
		for(int i = 0; i < names.Length; ++i) {
			if(names[i] == text) {
				return values[i];
			}
		}

		return defaultVal;
	}
	
	public static TargetType ConvertStringToTargetType(string text) {
		return ConvertStringToEnumType<TargetType>(text, TargetType.DEFAULT);
	}

	public abstract void ReadNonStatFieldsFromJSON(JSONObject json);

	/// <summary>
	/// Base of all stat values; GetAsInt and GetAsFloat return null unless the subclass is of that
	/// kind.
	/// </summary>
	public class StatValue {
		public StatValue() {}
		public virtual TypeCode Type { get { return TypeCode.Object; } }
		public virtual StatIntValue GetAsInt() { return null; }
		public virtual StatFloatValue GetAsFloat() { return null; }
	};

	public delegate void OnStatIntValueChangedHandler(int delta, int newValue, int maxValue);
	public abstract class StatIntValue : StatValue {
		public abstract void Init(int baseValue);
		
		public event OnStatIntValueChangedHandler OnStatChanged;
		protected void NotifyChanged(int delta, int newValue, int maxValue) {
			if(OnStatChanged != null) {
				OnStatChanged(delta, newValue, maxValue);
			}
		}
		
		public override TypeCode Type { get { return TypeCode.Int32; } }
		public override StatIntValue GetAsInt() { return this; }
		public abstract int IntValue { get; }

		/// <summary>
		/// The delta is measured through IntValue before and after, so each subclass's own formula
		/// and clamping decide what is reported; the third argument is always 0.
		/// </summary>
		public virtual int IntAdd {
			get { return intAdd; }
			set {
				int delta = -IntValue;
				intAdd = value;
				delta += IntValue;
				
				if(delta != 0) {
					NotifyChanged(delta, IntValue, 0);
				}
			}
		}
		/// <summary>
		/// A fractional modifier, e.g. 0.5 on a base of 10 gives 15.
		/// </summary>
		public virtual float IntMod {
			get { return intMod; }
			set {
				int delta = -IntValue;
				intMod = value;
				delta += IntValue;
				
				if(delta != 0) {
					NotifyChanged(delta, IntValue, 0);
				}
			}
		}

		protected int intAdd;
		protected float intMod;
	};

	public delegate void OnStatFloatValueChangedHandler(float delta, float newValue, float maxValue);
	public abstract class StatFloatValue : StatValue {
		public abstract void Init(float baseValue);
		
		public event OnStatFloatValueChangedHandler OnStatChanged;
		protected void NotifyChanged(float delta, float newValue, float maxValue) {
			if(OnStatChanged != null) {
				OnStatChanged(delta, newValue, maxValue);
			}
		}
		
		public override TypeCode Type { get { return TypeCode.Single; } }
		public override StatFloatValue GetAsFloat() { return this; }
		public abstract float FloatValue { get; }
		
		public virtual float FloatAdd {
			get { return floatAdd; }
			set {
				float delta = -FloatValue;
				floatAdd = value;
				delta += FloatValue;
				
				if(delta != 0) {
					NotifyChanged(delta, FloatValue, 0);
				}
			}
		}
		public virtual float FloatMod {
			get { return floatMod; }
			set {
				float delta = -FloatValue;
				floatMod = value;
				delta += FloatValue;
				
				if(delta != 0) {
					NotifyChanged(delta, FloatValue, 0);
				}
			}
		}
		
		protected float floatAdd;
		protected float floatMod;
	};

	public class StatIntValueStrict : StatIntValue {
		public StatIntValueStrict() { }
		public int IntBase { get; set; }
		
		public override void Init(int baseValue) {
			// Modifiers are reset before the base is set; the auto-property IntBase raises no
			// change event.
			IntMod = 0.0f;
			IntAdd = 0;
			IntBase = baseValue;
		}

		/// <summary>
		/// Adding 0.5 before the cast rounds, e.g. base 7 with mod 0.1 gives (int)8.2 = 8, then
		/// IntAdd is added.
		/// </summary>
		public override int IntValue { get { return (int)(IntBase * (1.0f + IntMod) + 0.5f) + IntAdd; } }
	};

	/// <summary>
	/// Stores the final value itself; the base is not kept and is recovered from the value when the
	/// modifier changes.
	/// </summary>
	public class StatIntValueTransient : StatIntValue {
		public StatIntValueTransient() { }

		public override void Init(int baseValue) {
			IntMod = 0.0f;
			IntAdd = 0;
			SetIntValue(baseValue);
		}
		protected void RecalculateValue(float intBase) {
			intValue = (int)(intBase * (1.0f + IntMod) + 0.5f) + IntAdd;
		}
		protected float UpdateBaseValue() {
			return (intValue - IntAdd) / (1.0f + IntMod);
		}
		
		public override int IntAdd {
			get { return intAdd; }
			set {
				// The add change is applied straight to the stored value instead of recomputing
				// it.
				int delta = value - intAdd;
				intAdd = value;
				intValue += delta;
				
				if(delta != 0) {
					NotifyChanged(delta, IntValue, 0);
				}
			}
		}
		public override float IntMod {
			get { return intMod; }
			set {
				// Only exactly -1 is rejected, because 1 + mod would then be zero in
				// UpdateBaseValue.
				if(value == -1.0f) {
					Debug.LogError("Transient Int Stat has been modded to -1.0f, which is an invalid setting that causes divide by zero errors!");
					return;
				}
				int delta = -intValue;
				// Example: value 15 with add 0 and mod 0.5 gives base 10; a new mod of 0.2 then
				// gives (int)(12 + 0.5) = 12, reported as delta -3.
				float intBase = UpdateBaseValue();
				intMod = value;
				RecalculateValue(intBase);
				delta += intValue;
				
				if(delta != 0) {
					NotifyChanged(delta, IntValue, 0);
				}
			}
		}
		
		public override int IntValue {
			get { return intValue; }
		}

		/// <summary>
		/// Replaces the whole value, which later mod changes treat as already including the current
		/// mod and add.
		/// </summary>
		public virtual void SetIntValue(int value) {
			int delta = value - intValue;
			intValue = value;
			if(delta != 0) {
				NotifyChanged(delta, intValue, 0);
			}
		}

		protected int intValue;
	};

	public class StatFloatValueStrict : StatFloatValue {
		public StatFloatValueStrict() { }
		public float FloatBase { get; set; }
		
		public override void Init(float baseValue) {
			FloatMod = 0.0f;
			FloatAdd = 0;
			FloatBase = baseValue;
		}

		/// <summary>
		/// Unlike the int form, no rounding is applied.
		/// </summary>
		public override float FloatValue { get { return FloatBase * (1.0f + FloatMod) + FloatAdd; } }
	};
	
	public class StatFloatValueTransient : StatFloatValue {
		public StatFloatValueTransient() { }
		
		public override void Init(float baseValue) {
			FloatMod = 0.0f;
			FloatAdd = 0;
			SetFloatValue(baseValue);
		}
		protected void RecalculateValue(float floatBase) {
			floatValue = floatBase * (1.0f + FloatMod) + FloatAdd;
		}
		protected float UpdateBaseValue() {
			// Same back-solving as the int transient, without rounding.
			return (floatValue - FloatAdd) / (1.0f + FloatMod);
		}
		
		public override float FloatAdd {
			get { return floatAdd; }
			set {
				float delta = value - floatAdd;
				floatAdd = value;
				floatValue += delta;
				
				if(delta != 0) {
					NotifyChanged(delta, FloatValue, 0);
				}
			}
		}
		public override float FloatMod {
			get { return floatMod; }
			set {
				// Rejected for the same reason as in the int form: 1 + mod would be zero.
				if(value == -1.0f) {
					Debug.LogError("Transient Float Stat has been modded to -1.0f, which is an invalid setting that causes divide by zero errors!");
					return;
				}
				
				float delta = -floatValue;
				float floatBase = UpdateBaseValue();
				floatMod = value;
				RecalculateValue(floatBase);
				delta += floatValue;

				if(delta != 0) {
					NotifyChanged(delta, FloatValue, 0);
				}
			}
		}
		public override float FloatValue {
			get { return floatValue; }
		}

		public virtual void SetFloatValue(float value) {
			float delta = value - floatValue;
			floatValue = value;
			if(delta != 0) {
				NotifyChanged(delta, FloatValue, 0);
			}
		}

		protected float floatValue;
	};

	public class StatIntValueRange : StatIntValueStrict {
		public StatIntValueRange(int _minValue, int _maxValue) {
			minValue = _minValue;
			maxValue = _maxValue;
		}

		protected int minValue;
		protected int maxValue;
		
		/// <summary>
		/// Only the reported value is clamped; base, mod and add keep their own values, e.g. range
		/// 0..10 with base 8 and add 5 reads 10, and an IntAdd change from 0 to 5 reports delta 2.
		/// </summary>
		public override int IntValue { 
			get { 
				int value = (int)(IntBase * (1.0f + IntMod) + 0.5f) + IntAdd;
				if(value < minValue) {
					return minValue;
				} else if(value > maxValue) {
					return maxValue;
				} else {
					return value;
				}
			} 
		}
	};

	public class StatFloatValueRange : StatFloatValueStrict {
		public StatFloatValueRange(float _minValue, float _maxValue) {
			minValue = _minValue;
			maxValue = _maxValue;
		}
		
		protected float minValue;
		protected float maxValue;
		
		/// <summary>
		/// Clamped the same way as the int range, with no rounding.
		/// </summary>
		public override float FloatValue { 
			get { 
				float value = FloatBase * (1.0f + FloatMod) + FloatAdd;
				if(value < minValue) {
					return minValue;
				} else if(value > maxValue) {
					return maxValue;
				} else {
					return value;
				}
			} 
		}
	};

	/// <summary>
	/// Keeps the value between 0 and the linked stat's current IntValue.
	/// </summary>
	public class StatIntValueWithMax : StatIntValueTransient {
		public StatIntValueWithMax(StatIntValue _maxValue) {
			maxValue = _maxValue;
			// Subscribes so that a change in the max re-clamps this value.
			maxValue.OnStatChanged += MaxValueChanged;
		}
		
		void MaxValueChanged(int delta, int newValue, int maxValue) {
			// Reapplying the current value only lowers it, e.g. 50 with the max dropping from 100
			// to 40 becomes 40 and reports -10; raising the max does not raise it.
			SetIntValue(intValue);
		}

		public StatIntValue MaxValue { get { return maxValue; } }
		
		public override int IntValue {
			get { return intValue; }
		}

		/// <summary>
		/// Negative values become 0; unlike the other value classes, the notification passes the
		/// current max as its third argument.
		/// </summary>
		public override void SetIntValue(int value) {
			int lastValue = intValue;
			if(value < 0) {
				intValue = 0;
			} else if(value > maxValue.IntValue) {
				intValue = maxValue.IntValue;
			} else {
				intValue = value;
			}

			if(lastValue != intValue) {
				NotifyChanged(intValue - lastValue, intValue, maxValue.IntValue);
			}
		}

		protected StatIntValue maxValue;
	};
}
