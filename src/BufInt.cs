/*
 * Changes one int stat of the target by an added, subtracted or multiplied amount that grows with
 * the owner's level. GetInitialState resolves the stat named by label and snapshots Value and
 * ValueMod. Apply, ApplyInterval and Remove then work from that snapshot. Managed operations
 * accumulate into IntAdd or IntMod and are reversed by Remove. Non-managed operations on a
 * transient stat overwrite its value directly.
 */
using UnityEngine;

public class BufInt : BufBase
{
	public class BufIntState : BufBaseState
	{
		public StatBase.StatIntValue statVal;
		public StatBase.StatIntValueTransient statValTrans;
		public int value;
		public float valueMod;
    }

	public BufOperation opType;
	/// <summary>
	/// value and perLevel drive ADD and SUBTRACT and their managed forms, while valueMod and
	/// perLevelMod drive MOD and MOD_MANAGED.
	/// </summary>
	[SerializeField, HideInInspector] protected int value;
	[HideInInspector, SerializeField] protected int perLevel;
	[HideInInspector, SerializeField] protected float valueMod;
	[HideInInspector, SerializeField] protected float perLevelMod;

	public BufInt():base()
	{
		
	}

	/// <summary>
	/// Example: value 5, perLevel 2 and owner level 3 give 11. Without an owner the base value is
	/// used.
	/// </summary>
	public int Value
    {
		get
		{
            if (owner)
            {
                return value + owner.level * perLevel;
            }
            return value;
		}
	}
	public float ValueMod
	{
		get
		{
			if (owner)
			{
				return valueMod + owner.level * perLevelMod;
			}
			return valueMod;
		}
	}

	public override JSONObject ToJSON()
	{
		JSONObject retObj = base.ToJSON();
		
		retObj.AddField("op",opType.ToString());
		// Only the pair matching the operation is written. On load the other pair keeps whatever
		// value it already had.
		if(opType == BufOperation.MOD || opType == BufOperation.MOD_MANAGED)
		{
			retObj.AddField("valueMod",valueMod);
			retObj.AddField("perLevelMod",perLevelMod);
		}
		else
		{
			retObj.AddField("value",value);
			retObj.AddField("perLevel",perLevel);
		}		
		
		return retObj;
	}
	
	public override void FromJSON(JSONObject bufJSON,bool fetchingStats = false)
	{
		base.FromJSON(bufJSON,fetchingStats);

        for(int i = 0; i < bufJSON.list.Count; i++)
        {
            string jsonKey = bufJSON.keys[i];
            JSONObject jsonVal = bufJSON.list[i];

            if("op" == jsonKey)
            {
                opType = BufBase.ConvertStringToBufOperation(jsonVal.str);
            }
            else if("value" == jsonKey)
            {
                // The cast truncates toward zero, so 3.7 becomes 3.
                value = (int)(jsonVal.n + Mathf.Epsilon);
            }
            else if("perLevel" == jsonKey)
            {
                perLevel = (int)(jsonVal.n + Mathf.Epsilon);
            }
            else if("valueMod" == jsonKey)
            {
                valueMod = jsonVal.n;
            }
            else if("perLevelMod" == jsonKey)
            {
                perLevelMod = jsonVal.n;
            }
        }
	}

	public override BufBaseState GetInitialState(StatBase stats, Component activator)
	{
		BufIntState state = new BufIntState();
		state.statVal = stats.GetIntStatValue(label);
        // Null for a non-transient stat, which sends DoApply to the IntAdd and IntMod branch.
        state.statValTrans = state.statVal as StatBase.StatIntValueTransient;

        // Update these values now if anything has changed since FromJSON
        state.value = Value;
		state.valueMod = ValueMod;
		return state;
	}

    public override void Apply(BufBaseState baseState,bool everApplied)
	{
		BufIntState state = baseState as BufIntState;
        // Only apply once, unless opType is MOD_MANAGED or ADD_MANAGED or SUBTRACT_MANAGED
        if (state == null || (everApplied && !IsBufOpManaged(opType)))
        {
            return;
        }

		DoApply(state,state.value,state.valueMod);
	}
	
	/// <summary>
	/// On a transient stat, MOD sets the value to the rounded product; for example, 40 with
	/// changeMod 1.5 becomes 60. Otherwise changes are accumulated into IntAdd or IntMod. Operation
	/// types not listed change nothing.
	/// </summary>
	public void DoApply(BufIntState state,int change,float changeMod)
	{
		if (state.statVal != null)
		{
			// Non-managed operations on a transient stat set its value directly
			if ( !IsBufOpManaged(opType) && state.statValTrans != null)
			{
				switch (opType)
				{
					case BufOperation.MOD:			state.statValTrans.SetIntValue(Mathf.RoundToInt(changeMod * state.statVal.IntValue)); break;
					case BufOperation.ADD:			state.statValTrans.SetIntValue(state.statVal.IntValue + change); break;
					case BufOperation.SUBTRACT:		state.statValTrans.SetIntValue(state.statVal.IntValue - change); break;
				}
				
			}
			else
			{
				switch (opType)
				{
					case BufOperation.MOD:
					case BufOperation.MOD_MANAGED: state.statVal.IntMod += changeMod; break;
					case BufOperation.ADD:
					case BufOperation.ADD_MANAGED: state.statVal.IntAdd += change; break;
					case BufOperation.SUBTRACT:
					case BufOperation.SUBTRACT_MANAGED: state.statVal.IntAdd -= change; break;
				}
			}
		}
	}

	protected int GetPercentValue(float percent,int value)
	{
		// Rounds half up for non-negative products, so 0.5 × 5 = 2.5 gives 3.
		return (int)((percent * value) + 0.5f);
	}

	protected float GetPercentValue(float percent, float value)
	{
		return (percent * value);
	}

	public override void ApplyInterval(BufBaseState baseState,float percentNow,float percentPrev)
	{
		BufIntState state = baseState as BufIntState;
		
		if(state != null)
		{
			// Taking the difference of rounded cumulative amounts makes the rounded steps add up
			// to the full total. Example: value 10 at percents 0.333, 0.667 and 1.0 gives steps 3,
			// 4 and 3.
			int changeSoFar = GetPercentValue(percentNow,state.value) - GetPercentValue(percentPrev,state.value);
			float changeModSoFar = GetPercentValue(percentNow, state.valueMod) - GetPercentValue(percentPrev, state.valueMod);
			
			DoApply(state,changeSoFar,changeModSoFar);
		}
	}

	public override void Remove(BufBaseState baseState,float percent,bool final)
	{
		BufIntState state = baseState as BufIntState;
	
		if (state != null && state.statVal != null)
		{
			// Only managed operations are undone, each by the given percent of its full amount.
			// Non-managed changes are left in place.
			switch (opType)
			{
				case BufOperation.ADD_MANAGED: state.statVal.IntAdd -= GetPercentValue(percent, state.value); break;
				case BufOperation.SUBTRACT_MANAGED: state.statVal.IntAdd += GetPercentValue(percent, state.value); break;
				case BufOperation.MOD_MANAGED: state.statVal.IntMod -= GetPercentValue(percent, state.valueMod); break;
			}
		}
	}
}
