/*
 * Deals integer damage of a chosen damage type to the buffed character, scaling each amount by the
 * owner's damage bonuses as captured when the state was created.
 */
using UnityEngine;

public class BufDamage : BufCustomInt
{
    public StatWeapon.DamageTypes damageType;

    public override JSONObject ToJSON()
    {
        JSONObject data = base.ToJSON();
        data.AddField("damageType", damageType.ToString());
        return data;
    }

    public override void FromJSON(JSONObject bufJSON, bool fetchingStats = false)
    {
        base.FromJSON(bufJSON, fetchingStats);

        JSONObject damageTypeJson = bufJSON.GetField("damageType");
        if(damageTypeJson != null)
        {
            damageType = StatBase.ConvertStringToEnumType(damageTypeJson.str, StatWeapon.DamageTypes.NONE);
        }
    }

    public override BufBaseState GetInitialState(StatBase stats, Component activator)
    {
        // create state from stats

        BufDamageState state = new BufDamageState();
        AssignStateValues(state, stats, activator);

        // Reads owner directly, so SetOwner must be called before a state is created; the bonuses
        // stay fixed for the life of this state.
        state.damageBonus = owner.damageBonus.FloatValue;
        state.damageBonusFlat = owner.damageBonusFlat.IntValue;
        state.statWeapon = GetComponentInParent<StatWeapon>();
        return state;
    }

    public override void DoApply(BufCustomIntState baseState, int change)
    {
        BufDamageState state = baseState as BufDamageState;
        if (owner != null && state != null)
        {
            // The bonus multiplies and is rounded before the flat bonus is added: change 10, bonus
            // 0.25 and flat 3 give (int)13.0 + 3 = 16. Totals of zero or less deal no damage.
            change = (int)(0.5 + change * (1.0 + state.damageBonus)) + state.damageBonusFlat;
            if (change <= 0)
            {
                return;
            }
        }

        state.statChar.AttackCharacter(owner, this.damageType, change);
    }

    public class BufDamageState : BufCustomIntState
    {
        public float damageBonus;
        public int damageBonusFlat;
        public StatWeapon statWeapon;
    }
}
