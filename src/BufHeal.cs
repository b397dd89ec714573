/*
 * Heals the target's character by an int amount, raised by the owner's percentage and flat healing
 * bonuses captured when the buf starts.
 */
using UnityEngine;

public class BufHeal : BufCustomInt
{
    public class BufHealState : BufCustomIntState
    {
        public float healingBonus;
        public int healingBonusFlat;
    }

	public BufHeal():base() { }

    public override BufBaseState GetInitialState(StatBase stats, Component activator)
	{
		BufHealState state = new BufHealState();
		AssignStateValues(state, stats, activator);
		// The bonuses are read once into the state, so later changes to the owner's bonuses do not
		// affect a buf already running.
		state.healingBonus = owner.healingBonus.FloatValue;
        state.healingBonusFlat = owner.healingBonusFlat.IntValue;
		return state;
	}
	
	public override void DoApply(BufCustomIntState baseState,int change)
	{
		BufHealState state = baseState as BufHealState;
        if (owner != null && state != null)
        {

            // Adding 0.5 before truncation rounds to nearest for positive values. Example: change
            // 10, bonus 0.2 and flat 3 give (int)(12.5) = 12, then 15.
            change = (int)(0.5 + change * (1.0 + state.healingBonus)) + state.healingBonusFlat;

            // A non-positive result skips healing entirely.
            if (change <= 0)
            {
                return;
            }
        }
		state.statChar.HealCharacter(change);
	}
}
