/*
 * Serves as the base for float-valued buffs whose effect a subclass delivers through DoApply and
 * DoRemove. GetInitialState snapshots the level-scaled Value, the target and the activator into a
 * state. Apply sends the full amount only on first application, and ApplyInterval sends the share
 * gained since the previous percent. Remove forwards the percent and the final flag to DoRemove.
 */
using UnityEngine;

public abstract class BufCustomFloat : BufBase
{
    [SerializeField] protected float value = 0.0f;
    [SerializeField] protected float perLevel = 0.0f;

    public float Value
    {
        get 
        {
            // Adds level scaling when an owner is set: value 5 and perLevel 2 at level 3 give 11.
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
                    value = field.n + Mathf.Epsilon;
                    break;

                case "perLevel":
                    perLevel = field.n + Mathf.Epsilon;
                    break;
            }
        }
    }

    public override BufBaseState GetInitialState(StatBase stats, Component activator)
    {
        BufCustomFloatState state = new BufCustomFloatState();
        AssignStateValues(state, stats, activator);
        return state;
    }

    public virtual void AssignStateValues(BufCustomFloatState state, StatBase stats, Component activator)
    {
        // statChar is null when stats is not a StatCharacter.
        state.statChar = stats as StatCharacter;
        state.activator = activator;
        // Snapshotting Value here keeps every later interval of this activation on the same
        // amount, even if the owner's level changes.
        state.value = Value;
    }

    public override void Apply(BufBaseState baseState, bool everApplied)
    {
        BufCustomFloatState state = baseState as BufCustomFloatState;
        if (state != null && !everApplied)
        {
            DoApply(state, state.value);
        }
    }

    protected float GetPercentValue(float percent, float value)
    {
        return (percent * value) + 0.5f;
    }

    public override void ApplyInterval(BufBaseState baseState, float percentNow, float percentPrev)
    {
        BufCustomFloatState state = baseState as BufCustomFloatState;
        if (state != null)
        {
            // The 0.5 added in GetPercentValue cancels in the difference, so the change is
            // (percentNow - percentPrev) * value; going from 0.25 to 0.5 of 8 gives 4.5 - 2.5 = 2.
            float changeInPercentage = GetPercentValue(percentNow, state.value) - GetPercentValue(percentPrev, state.value);
            DoApply(state, changeInPercentage);
        }
    }

    public override void Remove(BufBaseState baseState, float percent, bool final)
    {
        BufCustomFloatState state = baseState as BufCustomFloatState;
        if (state != null)
        {
            DoRemove(state, percent, final);
        }
    }

    public class BufCustomFloatState : BufBaseState
    {
        public StatCharacter statChar;
        public Component activator;
        public float value = 0.0f;
    }

    public abstract void DoApply(BufCustomFloatState state, float change);

    public abstract void DoRemove(BufCustomFloatState baseState, float percent, bool final);
}
