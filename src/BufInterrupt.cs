/*
 * Interrupts every WeaponBase on the target character and its children, once on the first Apply
 * and again on every interval, and does nothing on removal.
 */
using UnityEngine;

public class BufInterrupt : BufBase
{
	public class BufInterruptState : BufBaseState
	{
		public StatCharacter statChar;
		public Component activator;
    }

	public BufInterrupt():base() { }

    public override BufBaseState GetInitialState(StatBase stats, Component activator)
	{
		BufInterruptState state = new BufInterruptState();
		AssignStateValues(state, stats, activator);
		return state;
	}
    
	/// <summary>
	/// Virtual so subclasses can fill extra state. statChar is null when stats is not a
	/// StatCharacter.
	/// </summary>
	public virtual void AssignStateValues(BufInterruptState state, StatBase stats, Component activator)
	{
		state.statChar = stats as StatCharacter;
		state.activator = activator;
	}

	public override void Apply(BufBaseState baseState,bool everApplied)
	{
		BufInterruptState state = baseState as BufInterruptState;

		// The everApplied check keeps repeated Apply calls from interrupting again. ApplyInterval
		// has no such check and interrupts on every tick.
		if (state != null && !everApplied)
        {
            WeaponBase[] allEntityWeapons = state.statChar.GetComponentsInChildren<WeaponBase>();
            foreach(WeaponBase weapon in allEntityWeapons)
            {
                weapon.Interrupt(false);
            }

        }
	}
	
	public override void ApplyInterval(BufBaseState baseState,float percentNow,float percentPrev)
	{
		BufInterruptState state = baseState as BufInterruptState;
		
		if(state != null)
        {
            WeaponBase[] allEntityWeapons = state.statChar.GetComponentsInChildren<WeaponBase>();
            foreach (WeaponBase weapon in allEntityWeapons)
            {
                weapon.Interrupt(false);
            }
        }
	}

    // Nothing to do
	public override void Remove(BufBaseState state,float percent,bool final){}
}
