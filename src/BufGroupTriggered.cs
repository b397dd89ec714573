/*
 * Holds the two trigger conditions for a buf group. Each condition has a stat name, an operator, a
 * threshold and a percentage flag. ToJSON and ApplyJSON carry them alongside the base group fields
 * under matching keys. CreateInstance attaches a BufGroupTriggeredInstance to the stat's
 * GameObject and hands it this object, so the instance copies the settings and does all watching
 * of stat values.
 */
using UnityEngine;

/// <summary>Applies its Bufs while the stat named by triggerApplyStatName
/// satisfies triggerApplyOperator against triggerApplyValue, and removes them
/// again once that no longer holds or once the stat named by
/// triggerRemoveStatName satisfies triggerRemoveOperator against
/// triggerRemoveValue. Values flagged as percentages are scaled by the
/// stat's maximum.</summary>
public class BufGroupTriggered : BufGroup
{
	/// <summary>
	/// Operators are stored in JSON by member name, through ToString and then Enum.Parse, so
	/// renaming a member makes saved groups fail to load.
	/// </summary>
	public enum TriggerOperator
	{
		LESS_THAN=0,
		LESS_THAN_OR_EQUAL=1,
		EQUAL=2,
		GREATER_THAN_OR_EQUAL=3,
		GREATER_THAN = 4
	}

	[HideInInspector]
	public string triggerApplyStatName;

	[HideInInspector]
	public TriggerOperator triggerApplyOperator;

	[HideInInspector]
	public float triggerApplyValue;

	[HideInInspector]
	public string triggerRemoveStatName;

	[HideInInspector]
	public TriggerOperator triggerRemoveOperator;

	[HideInInspector]
	public float triggerRemoveValue;

	/// <summary>
	/// Defaults to true, so a threshold such as 0.25 means a quarter of the stat's maximum. Only
	/// int stats with a maximum can use it; a percentage threshold on any other int stat never
	/// matches, and float stats ignore the flag.
	/// </summary>
	[HideInInspector]
	public bool triggerApplyValueIsPercentage = true;

	[HideInInspector]
	public bool triggerRemoveValueIsPercentage = true;


	/// <summary>
	/// instanceClassName is the component type name passed to the factory in CreateInstance.
	/// </summary>
	private BufGroupTriggered()
	{
		instanceClassName = "BufGroupTriggeredInstance";
	}

	public override JSONObject ToJSON(BufSerializeFilter filterCallback)
	{
		// Base fields come first, then the eight trigger fields, whose keys must match the ones
		// ApplyJSON compares against.
		JSONObject json = base.ToJSON(filterCallback);

		json.AddField("applyStatName", triggerApplyStatName);
		json.AddField("applyOperator", triggerApplyOperator.ToString());
		json.AddField("applyValue", triggerApplyValue);
		json.AddField("applyValueIsPercentage", triggerApplyValueIsPercentage);
		json.AddField("removeStatName", triggerRemoveStatName);
		json.AddField("removeOperator", triggerRemoveOperator.ToString());
		json.AddField("removeValue", triggerRemoveValue);
		json.AddField("removeValueIsPercentage", triggerRemoveValueIsPercentage);

		return json;
	}

	public override void ApplyJSON(JSONObject jsonBufGroup,bool fetchingStats = false)
	{
		base.ApplyJSON(jsonBufGroup,fetchingStats);
		
		// Keys and values are walked as parallel lists. Unknown keys are ignored, absent keys
		// leave the current field values in place, and an operator name that Enum.Parse does not
		// recognise throws.
		for (int i = 0; i < jsonBufGroup.list.Count; i++)
		{
			string jsonKey = jsonBufGroup.keys[i];
			JSONObject jsonVal = jsonBufGroup.list[i];

			if ("applyStatName" == jsonKey)
			{
				this.triggerApplyStatName = jsonVal.str;
			}
			else if ("applyOperator" == jsonKey)
			{
				this.triggerApplyOperator = (TriggerOperator)System.Enum.Parse(typeof(TriggerOperator), jsonVal.str);
			}
			else if ("applyValue" == jsonKey)
			{
				this.triggerApplyValue = jsonVal.f;
			}
			else if ("applyValueIsPercentage" == jsonKey)
			{
				this.triggerApplyValueIsPercentage = jsonVal.b;
			}
			else if ("removeStatName" == jsonKey)
			{
				this.triggerRemoveStatName = jsonVal.str;
			}
			else if ("removeOperator" == jsonKey)
			{
				this.triggerRemoveOperator = (TriggerOperator)System.Enum.Parse(typeof(TriggerOperator), jsonVal.str);
			}
			else if ("removeValue" == jsonKey)
			{
				this.triggerRemoveValue = jsonVal.f;
			}
			else if ("removeValueIsPercentage" == jsonKey)
			{
				this.triggerRemoveValueIsPercentage = jsonVal.b;
			}
		}
	}

	public override BufGroupInstance CreateInstance(StatBase stats, WeaponBase weapon)
	{
		VerifyBufCategory();

		// The as cast gives null unless instanceClassName names a BufGroupTriggeredInstance type.
		BufGroupTriggeredInstance bufGroupInstance = BufGroupInstance.Factory.AddComponent(instanceClassName, stats.gameObject, false) as BufGroupTriggeredInstance;
		
		// Initialization copies the trigger settings from this group into the new instance.
		bufGroupInstance.InitializeBufGroupInstance(this, stats, weapon);

		return bufGroupInstance;
	}
}
