using UnityEngine;

/// <summary>
/// Modifies power directly.
/// </summary>
public class BufPower : BufCustomInt
{
	public override void DoApply( BufCustomIntState state, int change )
	{
		// Only positive changes are applied.
		if ( change <= 0 )
		{
			return;
		}
		
		StatCharacterJaltaria statCharacterJaltaria = state.statChar as StatCharacterJaltaria;
		
		if ( statCharacterJaltaria != null )
		{
			// StatCharacterJaltaria characters go through PowerCharacter. Any other character has its
			// power stat raised directly.
			statCharacterJaltaria.PowerCharacter( change, true ); // Track temporary power
		}
		else
		{
			state.statChar.power.SetIntValue( state.statChar.power.IntValue + change );
		}
	}
}
