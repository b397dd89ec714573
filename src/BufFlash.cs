/*
 * Flashes the entity that carries the stats in flashColor, using flashDuration and flashFadeTime,
 * once on first application and again on every interval tick; removal leaves nothing to undo.
 */
using UnityEngine;

/// <summary>
/// Flashes the targetted entity purely visual effect.
/// </summary>
public class BufFlash : BufBase
{
	public Color flashColor = Color.white;
	public float flashDuration = .04f;
	public float flashFadeTime = .02f;

	public override BufBase.BufBaseState GetInitialState( StatBase stats, UnityEngine.Component activator )
	{
		BufFlashState state = new BufFlashState();

		// GetComponent searches only the stats' own GameObject, not its parents.
		state.entity = stats.GetComponent<EntityController>();
		state.activator = activator;

		return state;
	}
	
	public override void Apply( BufBaseState baseState, bool everApplied )
	{
		BufFlashState state = baseState as BufFlashState;

		// everApplied stops a re-application from flashing again; repeated flashes come from
		// ApplyInterval instead.
		if (state != null && !everApplied )
		{
			state.entity.Flash( flashColor, flashDuration, flashFadeTime );
		}
	}
	
	public override void ApplyInterval( BufBaseState baseState, float percentNow, float percentPrev )
	{
		BufFlashState state = baseState as BufFlashState;

		if ( state != null )
		{
			state.entity.Flash( flashColor, flashDuration, flashFadeTime );
		}
	}

	public override void Remove( BufBaseState baseState, float percent, bool final ) {
		// Do nothing
	}

	public class BufFlashState : BufBase.BufBaseState
	{
		public EntityController entity;
		public Component activator;
	}
}
