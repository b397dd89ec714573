/*
 * Slows the Buf time-scale group to timeScale, holds it for duration, then ramps back to 1 and
 * clears the group, all inside the ProcessTimeDilation coroutine timed with unscaled delta time. A
 * static field tracks the one active instance, so a new application cancels the previous one, and
 * disabling the active instance clears the group.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Allows slowing of the game over a set time.
/// </summary>
public class BufTimeDilation : BufBase
{
	public float timeScale = .1f;

	public float duration = .2f;

	public float rampInTime = 0;

	public float rampOutTime = .1f;

	public JetPackWeapon.RampMethods rampInStyle;

	public JetPackWeapon.RampMethods rampOutStyle = JetPackWeapon.RampMethods.GEOMETRIC;

	protected static BufTimeDilation activeTimeDilationBuf;

	public override JSONObject ToJSON()
	{
		JSONObject jsonStep = base.ToJSON();
		
		jsonStep.AddField( "timeScale", timeScale );
		jsonStep.AddField( "duration", duration );
		
		jsonStep.AddField( "rampInTime", rampInTime );
		jsonStep.AddField( "rampOutTime", rampOutTime );
		
		jsonStep.AddField( "rampInStyle",	rampInStyle.ToString() );
		jsonStep.AddField( "rampOutStyle", rampOutStyle.ToString() );
		
		return jsonStep;
	}
	
	public override void FromJSON( JSONObject bufJSON, bool fetchingStats = false )
	{
		base.FromJSON( bufJSON, fetchingStats );
		
		for ( int i = 0; i < bufJSON.list.Count; i++ )
		{
			string key = bufJSON.keys[i];
			JSONObject val = bufJSON.list[i];
			
			if ( key == "timeScale" )
			{
				timeScale = val.n;
			}
			else if ( key == "duration" )
			{
				duration = val.n;
			}
			else if ( key == "rampInTime" )
			{
				rampInTime = val.n;
			}
			else if ( key == "rampOutTime" )
			{
				rampOutTime = val.n;
			}
			else if ( key == "rampInStyle" )
			{
				rampInStyle = StatBase.ConvertStringToEnumType<JetPackWeapon.RampMethods>( val.str, JetPackWeapon.RampMethods.LINEAR );
			}
			else if ( key == "rampOutStyle" )
			{
				rampOutStyle = StatBase.ConvertStringToEnumType<JetPackWeapon.RampMethods>( val.str, JetPackWeapon.RampMethods.LINEAR );
			}
		}
	}

	public override void Apply( BufBaseState baseState, bool everApplied )
	{
		// Another time dilation buf is active, cancel it.
		if ( activeTimeDilationBuf != null )
		{
			// Cancelling without clearing leaves the current scale in place, so the new run ramps
			// from wherever the old one stopped; this also covers re-applying the same instance.
			activeTimeDilationBuf.CancelTimeDilation( false );
		}

		StartCoroutine( "ProcessTimeDilation" );
	}
	
	public override void ApplyInterval( BufBaseState state, float percentNow, float percentPrev ) { }
	
	public override void Remove( BufBaseState state, float percent, bool final ) { }
	
	protected IEnumerator ProcessTimeDilation()
	{
		activeTimeDilationBuf = this;

		float timer = 0;

		float startTimeScale = TimeScaleManager.GetTimeScale( TimeScaleGroup.Buf );
		float inTime = rampInTime;
		float outTime = rampOutTime;

		// Ramp only a percentage of full.
		if ( startTimeScale < 1 )
		{
			// Shortens the ramp in proportion to the distance left. For example, timeScale 0.1
			// with the group already at 0.55 scales rampInTime by 0.45 / 0.9 = 0.5. A start below
			// timeScale makes inTime negative, so the scale is set at once.
			inTime *= ( startTimeScale - timeScale ) / ( 1 - timeScale );
		}

		// Ramp up
		if ( inTime > 0 )
		{
			timer = inTime;
			
			while ( timer > 0 )
			{
				yield return null;

				// Unscaled time keeps the ramp's real-time length independent of the slowdown it
				// applies, and clamping at 0 lets the last step reach exactly timeScale.
				timer = Mathf.Max( timer - Time.unscaledDeltaTime, 0 );
				
				TimeScaleManager.SetTimeScale( JetPackWeapon.TweenValues( startTimeScale, timeScale, 1 - timer / inTime, rampInStyle ), TimeScaleGroup.Buf );
			}
		}
		else
		{
			TimeScaleManager.SetTimeScale( timeScale, TimeScaleGroup.Buf );
		}

		// Hold
		timer = duration;

		while ( timer > 0 )
		{
			yield return null;

			timer = Mathf.Max( timer - Time.unscaledDeltaTime, 0 );
		}

		// Ramp down
		if ( outTime > 0 )
		{
			timer = outTime;

			while ( timer > 0 )
			{
				yield return null;

				timer = Mathf.Max( timer - Time.unscaledDeltaTime, 0 );
				
				// The ramp out always runs from timeScale to 1, not back to the starting scale.
				TimeScaleManager.SetTimeScale( JetPackWeapon.TweenValues( timeScale, 1, 1 - timer / outTime, rampOutStyle ), TimeScaleGroup.Buf );
			}
		}

		TimeScaleManager.ClearTimeScale( TimeScaleGroup.Buf );
		activeTimeDilationBuf = null;
	}

	protected void CancelTimeDilation( bool resetTimeDilation )
	{
		StopCoroutine( "ProcessTimeDilation" );

		// Apply passes false so that the next run inherits the current scale; OnDisable passes
		// true because no coroutine will be left to restore it.
		if ( resetTimeDilation )
		{
			TimeScaleManager.ClearTimeScale( TimeScaleGroup.Buf );
		}

		if ( activeTimeDilationBuf == this )
		{
			activeTimeDilationBuf = null;
		}
	}

	protected void OnDisable()
	{
		if ( activeTimeDilationBuf == this )
		{
			CancelTimeDilation( true );
		}
	}
}
