/*
 * Drives a float shader property on targetRenderer's material toward appliedValue when the buf
 * applies, and back to the value read at setup when it is removed, optionally over lerpTime
 * seconds in a coroutine. The lerp state lives on the component, so each new Apply or Remove stops
 * any running lerp before starting its own.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Sets the value of the specified float parameter, visual only.
/// </summary>
public class BufMaterialFloatParam : BufBase
{
	public string paramName = string.Empty;

	public float appliedValue = 1;

	public Renderer targetRenderer;

	public float lerpTime = 0;

	protected float initialValue;
	protected float currentValue;

	protected bool isLerping;
	protected float lerpToValue;

	public override JSONObject ToJSON()
	{
		JSONObject jsonStep = base.ToJSON();

		if ( paramName != string.Empty )
		{
			jsonStep.AddField( "paramName", paramName );
		}

		if ( appliedValue != 1 )
		{
			jsonStep.AddField( "appliedValue", appliedValue );
		}

		if ( lerpTime != 0 )
		{
			jsonStep.AddField( "lerpTime", lerpTime );
		}

		return jsonStep;
	}

	public override void FromJSON( JSONObject bufJSON, bool fetchingStats = false )
	{
		base.FromJSON( bufJSON, fetchingStats );
		
		paramName		= JsonUtils.GetFieldStringFromJSON( bufJSON, "paramName", paramName );
		appliedValue	= JsonUtils.GetFieldFloatFromJSON( bufJSON, "appliedValue", appliedValue );
		lerpTime		= JsonUtils.GetFieldFloatFromJSON( bufJSON, "lerpTime", lerpTime );
	}

	protected void OnDisable()
	{
		// Disabling mid-lerp snaps the material to the pending target, so the value is not left
		// halfway.
		if ( isLerping )
		{
			isLerping = false;
			StopCoroutine( "LerpToParamValue" );
			SetParamValue( lerpToValue );
		}
	}
	
	public override BufBase.BufBaseState GetInitialState( StatBase stats, UnityEngine.Component activator )
	{
		if ( targetRenderer != null )
		{
			initialValue = currentValue = targetRenderer.material.GetFloat( paramName );
		}

		return base.GetInitialState( stats, activator );
	}

	public override void Apply( BufBaseState baseState, bool everApplied )
	{
		if ( isLerping )
		{
			isLerping = false;
			// StopCoroutine by name only stops coroutines that were started by name, which is why
			// both the start and the stop use the string.
			StopCoroutine( "LerpToParamValue" );
		}

		StartCoroutine( "LerpToParamValue", appliedValue );
	}
	
	public override void ApplyInterval( BufBaseState baseState, float percentNow, float percentPrev )
	{

	}
	
	public override void Remove( BufBaseState baseState, float percent, bool final )
	{
		if ( isLerping )
		{
			isLerping = false;
			StopCoroutine( "LerpToParamValue" );
		}

		StartCoroutine( "LerpToParamValue", initialValue );
	}

	protected IEnumerator LerpToParamValue( float targetValue )
	{
		isLerping = true;
		lerpToValue = targetValue;

		if ( lerpTime <= 0 )
		{
			SetParamValue( targetValue );
		}
		else
		{
			// The speed is fixed by the full applied range, so a full swing takes lerpTime in
			// either direction. For example, initial 0, applied 1 and lerpTime 0.5 give 2 units
			// per second, and a removal started halfway back takes 0.25 seconds.
			float lerpSpeed = Mathf.Abs( initialValue - appliedValue ) / lerpTime;
			
			do
			{
				// MoveTowards lands exactly on the target, so the equality test ends the loop.
				SetParamValue( Mathf.MoveTowards( currentValue, targetValue, lerpSpeed * Time.deltaTime ) );
				
				yield return null;
			}
			while ( currentValue != targetValue );
		}

		isLerping = false;
	}

	protected void SetParamValue( float value )
	{
		currentValue = value;

		if ( targetRenderer != null )
		{
			targetRenderer.material.SetFloat( paramName, currentValue );
		}
	}
}
