/*
 * Works as the integer counterpart of BufCustomFloat. GetInitialState snapshots the level-scaled
 * Value, the target and the activator. Apply passes the whole amount to DoApply once, and
 * ApplyInterval passes rounded increments. Remove does nothing at this level.
 */
using UnityEngine;

public abstract class BufCustomInt : BufBase
{
    [SerializeField] protected int value = 0;
    [SerializeField] protected int perLevel = 0;

    public int Value
    {
        get 
        {
            // Uses the same level scaling in integer arithmetic: value 4 and perLevel 2 at level 3
            // give 10.
            return owner ? value + owner.level * perLevel : value;
        }
    }

    public override JSONObject ToJSON()
    {
        JSONObject data = base.ToJSON();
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
                case "value":
                    value = (int)(field.n + Mathf.Epsilon);
                    break;

                case "perLevel":
                    perLevel = (int)(field.n + Mathf.Epsilon);
                    break;
            }
        }
    }

    public override BufBaseState GetInitialState(StatBase stats, Component activator)
    {
        BufCustomIntState state = new BufCustomIntState();
        AssignStateValues(state, stats, activator);
        return state;
    }

    public virtual void AssignStateValues(BufCustomIntState state, StatBase stats, Component activator)
    {
        state.statChar = stats as StatCharacter;
        state.activator = activator;
        state.value = Value;
    }

    public override void Apply(BufBaseState baseState, bool everApplied)
    {
        BufCustomIntState state = baseState as BufCustomIntState;
        if (state != null && !everApplied)
        {
            // Skipped on re-application, so the full amount lands once per state.
            DoApply(state, state.value);
        }
    }

    protected int GetPercentValue(float percent, int value)
    {
        // Rounds half up for non-negative products: 0.25 of 10 is 2.5, which becomes 3.
        return (int)((percent * value) + 0.5f);
    }

    public override void ApplyInterval(BufBaseState baseState, float percentNow, float percentPrev)
    {
        BufCustomIntState state = baseState as BufCustomIntState;
        if (state != null)
        {
            // Differencing two rounded running totals, instead of rounding each slice, keeps the
            // sum of all increments equal to the rounded total: value 10 going from 0 to 0.25 to
            // 0.5 gives 3, then 5 - 3 = 2.
            int changeInPercentage = GetPercentValue(percentNow, state.value) - GetPercentValue(percentPrev, state.value);
            DoApply(state, changeInPercentage);
        }
    }

    public override void Remove(BufBaseState baseState, float percent, bool final)
    {
    }

    public class BufCustomIntState : BufBaseState
    {
        public StatCharacter statChar;
        public Component activator;
        public int value = 0;
    }

    public abstract void DoApply(BufCustomIntState state, int change);
}
