/*
 * Watches up to two stats of its target and switches the group's Bufs on or off as their values
 * cross the configured thresholds. InitializeBufGroupInstance copies the settings from the
 * BufGroupTriggered. HookUpEvents resolves the stats by name and subscribes to their change
 * events; UnHookEvents undoes that. Every change event of either stat leads to
 * HandleTriggerStatChanged. That method uses the applied flag so activation and cancellation each
 * run once per crossing, and it tests both conditions through GetStatCompareValues.
 */
using UnityEngine;
public class BufGroupTriggeredInstance : BufGroupInstance
{
	/// <summary>
	/// True from ActivateBufGroup until CancelAllBuf. It keeps the group from being reactivated on
	/// every change event while the apply condition keeps holding.
	/// </summary>
	protected bool applied = false;
	/// <summary>
	/// Stays null when the name is not found. The apply test is then always false, so the group
	/// never activates.
	/// </summary>
	protected StatBase.StatValue triggerApplyStat;
	protected string triggerApplyStatName;
	protected BufGroupTriggered.TriggerOperator triggerApplyOperator;
	protected float triggerApplyValue;

	/// <summary>
	/// A null remove stat makes the remove test always false. Removal then happens only when the
	/// apply condition stops holding.
	/// </summary>
	protected StatBase.StatValue triggerRemoveStat;
	protected string triggerRemoveStatName;
	protected BufGroupTriggered.TriggerOperator triggerRemoveOperator;
	protected float triggerRemoveValue;

	protected bool triggerApplyValueIsPercentage = true;
	protected bool triggerRemoveValueIsPercentage = true;

	public BufGroupTriggeredInstance() : base() { }

	/// <summary>
	/// The trigger fields are copied before base initialization, so they are already set if that
	/// initialization makes use of them.
	/// </summary>
	public override void InitializeBufGroupInstance(BufGroup _bufGroup, StatBase _stats, WeaponBase _weapon=null)
	{
		BufGroupTriggered trigBufGroup = (BufGroupTriggered)_bufGroup;
		this.triggerApplyStatName = trigBufGroup.triggerApplyStatName;
		this.triggerApplyOperator = trigBufGroup.triggerApplyOperator;
		this.triggerApplyValue = trigBufGroup.triggerApplyValue;
		this.triggerApplyValueIsPercentage = trigBufGroup.triggerApplyValueIsPercentage;

		this.triggerRemoveStatName = trigBufGroup.triggerRemoveStatName;
		this.triggerRemoveOperator = trigBufGroup.triggerRemoveOperator;
		this.triggerRemoveValue = trigBufGroup.triggerRemoveValue;
		this.triggerRemoveValueIsPercentage = trigBufGroup.triggerRemoveValueIsPercentage;

		base.InitializeBufGroupInstance(_bufGroup, _stats, _weapon);
	}

	/// <summary>
	/// The int and float events have different signatures. Both adapters ignore their arguments and
	/// re-read the stats.
	/// </summary>
	void HandleTriggerStatIntChanged(int delta, int newValue, int maxValue)
	{
		HandleTriggerStatChanged();
	}

	void HandleTriggerStatFloatChanged(float delta, float newValue, float maxValue)
	{
		HandleTriggerStatChanged();
	}

	/// <summary>
	/// Example: apply LESS_THAN 0.25 as a percentage on a health stat with max 200 gives a
	/// threshold of 50. At health 40 the group activates; at 60 the apply test fails and all Bufs
	/// are cancelled. A true remove test both blocks activation and forces cancellation.
	/// </summary>
	void HandleTriggerStatChanged()
	{
		if (!applied && ShouldApplyTriggeredBufGroup() && !ShouldRemoveTriggeredBufGroup())
		{
			applied = true;
			ActivateBufGroup(statsAsArray, stats, true, 0.0f);
		}
		else if (applied && (ShouldRemoveTriggeredBufGroup() || !ShouldApplyTriggeredBufGroup()))
		{
			// Bufs are cancelled before the flag is cleared, so a failure in cancelling leaves
			// applied true.
			base.CancelAllBuf();
			
			applied = false;
		}
	}

	/// <summary>
	/// The handler is removed before it is added, so a stat used for both apply and remove, or a
	/// repeated HookUpEvents, ends with one subscription. Any stat that is not a StatIntValue must
	/// be a StatFloatValue, or the explicit cast throws.
	/// </summary>
	void RegisterForStatChanges(StatBase.StatValue stat)
	{
		if(stat is StatBase.StatIntValue)
		{
			StatBase.StatIntValue intVal = (StatBase.StatIntValue)stat;
			intVal.OnStatChanged -= HandleTriggerStatIntChanged;
			intVal.OnStatChanged += HandleTriggerStatIntChanged;
		}
		else
		{
			StatBase.StatFloatValue floatVal = (StatBase.StatFloatValue)stat;
			floatVal.OnStatChanged -= HandleTriggerStatFloatChanged;
			floatVal.OnStatChanged += HandleTriggerStatFloatChanged;
		}
	}

	/// <summary>
	/// Removing a handler that is not subscribed does nothing, so unregistering the same stat twice
	/// is harmless.
	/// </summary>
	void UnregisterForStatChanges(StatBase.StatValue stat)
	{
		if (stat is StatBase.StatIntValue)
		{
			(stat as StatBase.StatIntValue).OnStatChanged -= HandleTriggerStatIntChanged;
		}
		else
		{
			(stat as StatBase.StatFloatValue).OnStatChanged -= HandleTriggerStatFloatChanged;
		}
	}
	
	/// <summary>
	/// Stats are looked up at hook-up time, not at initialization. No test runs here, so the group
	/// is first considered on the next change event of either stat.
	/// </summary>
	public override void HookUpEvents()
	{
		// Find stats and subscribe to value changed events
		triggerApplyStat = stats.GetStatValue(triggerApplyStatName);
		if(triggerApplyStat != null)
		{
			RegisterForStatChanges(triggerApplyStat);
		}
		triggerRemoveStat = stats.GetStatValue(triggerRemoveStatName);
		if (triggerRemoveStat != null)
		{
			RegisterForStatChanges(triggerRemoveStat);
		}
	}

	public override void UnHookEvents()
	{
		// Unsubscribe from the stat events
		if(triggerApplyStat != null)
		{
			UnregisterForStatChanges(triggerApplyStat);
		}
		if (triggerRemoveStat != null)
		{
			UnregisterForStatChanges(triggerRemoveStat);
		}

		// Groups with no positive duration have their Bufs cancelled on unhook; groups with a
		// positive duration are not cancelled here.
		if (bufGroup.duration <= 0)
			base.CancelAllBuf();
	}

	/// <summary>
	/// Only the case for the configured operator is evaluated. EQUAL uses Mathf.Approximately, so
	/// it matches values within float tolerance rather than exact equality.
	/// </summary>
	bool ShouldApplyTriggeredBufGroup()
	{
		if (triggerApplyStat != null)
		{
			float statValue;
			float compareValue;

			switch (triggerApplyOperator)
			{
				case BufGroupTriggered.TriggerOperator.LESS_THAN:
					return (GetStatCompareValues(triggerApplyStat,triggerApplyValue,triggerApplyValueIsPercentage,out statValue,out compareValue) && statValue < compareValue);
				case BufGroupTriggered.TriggerOperator.LESS_THAN_OR_EQUAL:
					return (GetStatCompareValues(triggerApplyStat, triggerApplyValue,triggerApplyValueIsPercentage, out statValue, out compareValue) && statValue <= compareValue);
				case BufGroupTriggered.TriggerOperator.EQUAL:
					return (GetStatCompareValues(triggerApplyStat, triggerApplyValue,triggerApplyValueIsPercentage, out statValue, out compareValue) && Mathf.Approximately(statValue, compareValue));
				case BufGroupTriggered.TriggerOperator.GREATER_THAN_OR_EQUAL:
					return (GetStatCompareValues(triggerApplyStat, triggerApplyValue,triggerApplyValueIsPercentage, out statValue, out compareValue) && statValue >= compareValue);
				case BufGroupTriggered.TriggerOperator.GREATER_THAN:
					return (GetStatCompareValues(triggerApplyStat, triggerApplyValue, triggerApplyValueIsPercentage, out statValue, out compareValue) && statValue > compareValue);
			}
		}

		return false;
	}

	/// <summary>
	/// Mirrors the apply test, using the remove stat, operator, value and percentage flag.
	/// </summary>
	bool ShouldRemoveTriggeredBufGroup()
	{
		if (triggerRemoveStat != null)
		{
			float statValue;
			float compareValue;

			switch (triggerRemoveOperator)
			{
				case BufGroupTriggered.TriggerOperator.LESS_THAN:
					return (GetStatCompareValues(triggerRemoveStat,triggerRemoveValue,triggerRemoveValueIsPercentage,out statValue,out compareValue) && statValue < compareValue);
				case BufGroupTriggered.TriggerOperator.LESS_THAN_OR_EQUAL:
					return (GetStatCompareValues(triggerRemoveStat, triggerRemoveValue, triggerRemoveValueIsPercentage, out statValue, out compareValue) && statValue <= compareValue);
				case BufGroupTriggered.TriggerOperator.EQUAL:
					return (GetStatCompareValues(triggerRemoveStat, triggerRemoveValue, triggerRemoveValueIsPercentage, out statValue, out compareValue) && Mathf.Approximately(statValue, compareValue));
				case BufGroupTriggered.TriggerOperator.GREATER_THAN_OR_EQUAL:
					return (GetStatCompareValues(triggerRemoveStat, triggerRemoveValue, triggerRemoveValueIsPercentage, out statValue, out compareValue) && statValue >= compareValue);
				case BufGroupTriggered.TriggerOperator.GREATER_THAN:
					return (GetStatCompareValues(triggerRemoveStat, triggerRemoveValue, triggerRemoveValueIsPercentage, out statValue, out compareValue) && statValue > compareValue);
			}
		}

		return false;
	}

	/// <summary>
	/// Example: an int stat with max, threshold 0.25 as a percentage and MaxValue 200 gives
	/// compareValue 50. A percentage threshold on an int stat without a max returns false, so that
	/// condition never holds. Float stats compare their FloatValue against the raw threshold.
	/// </summary>
	bool GetStatCompareValues(StatBase.StatValue stat,float applyValue,bool isPercentage,out float statValue,out float compareValue)
	{
		statValue = 0;
		compareValue = applyValue;

		if (stat is StatBase.StatIntValue)
		{
			if (isPercentage && !(stat is StatBase.StatIntValueWithMax))
			{
				return false;
			}
			else if (isPercentage)
			{
				compareValue = (applyValue) * (stat as StatBase.StatIntValueWithMax).MaxValue.IntValue;
			}
			statValue = (stat as StatBase.StatIntValue).IntValue;
		}
		else
		{
			statValue = (stat as StatBase.StatFloatValue).FloatValue;
		}
		
		return true;
	}
}
