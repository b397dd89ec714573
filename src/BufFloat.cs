/*
 * Changes a named float stat by adding, subtracting or scaling it. Plain operations on a transient
 * stat value overwrite that value directly, and Apply delivers them only the first time. Managed
 * operations, and plain ones on other stat values, accumulate into the stat's FloatAdd or FloatMod
 * sums. Remove reverses only the managed operations.
 */
using UnityEngine;

public class BufFloat : BufBase
{
    public BufOperation opType;
    [SerializeField] protected float value = 0.0f;
    [SerializeField] protected float perLevel = 0.0f;

    public float Value
    {
        get 
        {
            // Gives value 2 and perLevel 0.5 at level 4 a result of 4.
            return owner ? value + owner.level * perLevel : value;
        }
    }

    public override JSONObject ToJSON()
    {
        JSONObject data = base.ToJSON();
        data.AddField("op", opType.ToString());
        data.AddField("value", value);
        data.AddField("perLevel", perLevel);
        return data;
    }

    public override void FromJSON(JSONObject bufJSON, bool fetchingStats = false)
    {
        base.FromJSON(bufJSON, fetchingStats);

        for (int i = 0; i < bufJSON.list.Count; ++i)
        {
            string key = bufJSON.keys[i];
            JSONObject field = bufJSON.list[i];
            switch (key)
            {
                case "op":
                    opType = ConvertStringToBufOperation(field.str);
                    break;

                case "value":
                    value = field.n;
                    break;

                case "perLevel":
                    perLevel = field.n + Mathf.Epsilon;
                    break;
            }
        }
    }

    public class BufFloatState : BufBaseState
    {
        public StatBase.StatFloatValue statVal;
        public StatBase.StatFloatValueTransient statValTrans;
        public float value;
    }

    public override BufBaseState GetInitialState(StatBase stats, Component activator)
    {
        BufFloatState state = new BufFloatState();

        state.statVal = stats.GetFloatStatValue(label);
        // Null when the stat value is not transient, which routes every operation into the
        // FloatAdd and FloatMod sums.
        state.statValTrans = state.statVal as StatBase.StatFloatValueTransient;
        state.value = Value;
        return state;
    }

    public override void Apply(BufBaseState baseState, bool everApplied)
    {
        BufFloatState state = baseState as BufFloatState;
        // A re-application repeats only managed operations; plain ones were already applied the
        // first time.
        if (state == null || (everApplied && !IsBufOpManaged(opType)))
        {
            return;
        }

        DoApply(state, state.value);
    }

    protected void DoApply(BufFloatState state, float change)
    {
        if (state.statVal != null)
        {
            // Plain operations on a transient value act on its current value, so MOD multiplies
            // it: 10 with change 1.5 becomes 15.
            if (!IsBufOpManaged(opType) && state.statValTrans != null)
            {
                switch (opType)
                {
                    case BufOperation.ADD:
                        state.statValTrans.SetFloatValue(state.statVal.FloatValue + change);
                        break;

                    case BufOperation.SUBTRACT:
                        state.statValTrans.SetFloatValue(state.statVal.FloatValue - change);
                        break;

                    case BufOperation.MOD:
                        state.statValTrans.SetFloatValue(state.statVal.FloatValue * change);
                        break;
                }
                return;
            }

            // MOD adds its change into FloatMod instead of multiplying, so MOD_MANAGED with 0.2
            // raises FloatMod by 0.2.
            switch (opType)
            {
                case BufOperation.ADD:
                case BufOperation.ADD_MANAGED:
                    state.statVal.FloatAdd += change;
                    break;

                case BufOperation.SUBTRACT:
                case BufOperation.SUBTRACT_MANAGED:
                    state.statVal.FloatAdd -= change;
                    break;

                case BufOperation.MOD:
                case BufOperation.MOD_MANAGED:
                    state.statVal.FloatMod += change;
                    break;
            }
        }
    }

    public override void ApplyInterval(BufBaseState baseState, float percentNow, float percentPrev)
    {
        BufFloatState state = baseState as BufFloatState;
        if (state != null)
        {
            float changeInPercentage;
            if (opType == BufOperation.MOD && state.statValTrans != null)
            {
                // A ratio of successive totals, so the multiplications compound to 1 + percentNow
                // * value. With value 0.5, going from 0 to 0.5 gives 1.25 and going from 0.5 to 1
                // gives 1.5 / 1.25 = 1.2, which together make 1.5.
                changeInPercentage = (1.0f + percentNow * state.value) / (1.0f + percentPrev * state.value);
            }
            else
            {
                // ADD, SUBTRACT and amounts summed into FloatMod use the linear difference. For example, 0.25 to 0.5 of 8 gives
                // 2.
                changeInPercentage = (percentNow * state.value) - (percentPrev * state.value);
            }

            DoApply(state, changeInPercentage);
        }
    }

    public override void Remove(BufBaseState baseState, float percent, bool final)
    {
        BufFloatState state = baseState as BufFloatState;
        if (state != null && state.statVal != null)
        {
            // Uses the current level-scaled Value: with percent 1 and Value 3, ADD_MANAGED takes 3
            // back out of FloatAdd and SUBTRACT_MANAGED puts 3 back.
            float change = percent * Value;
            switch (opType)
            {
                case BufOperation.ADD_MANAGED:
                    state.statVal.FloatAdd -= change;
                    break;

                case BufOperation.SUBTRACT_MANAGED:
                    state.statVal.FloatAdd += change;
                    break;

                case BufOperation.MOD_MANAGED:
                    state.statVal.FloatMod -= change;
                    break;
            }
        }
    }
}
