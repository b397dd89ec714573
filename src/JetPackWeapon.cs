/*
 * Base for jetpack weapons that slow the JetpackHit time-scale group on a hit. StartTimeDilation
 * records the hit and, if the owner's time-slow pool covers the weapon's cost, starts a timer.
 * ProcessTimeDilation runs after base.Update each frame: it ramps the group in, holds it, ramps it
 * back out, then clears it. The fuller the pool, the deeper the slow.
 */
using UnityEngine;
using System;

public class JetPackWeapon : WeaponBaseJaltaria
{
	public enum RampMethods
	{
		LINEAR,
		GEOMETRIC,
	}
	
	public float timeDilationScale = 0.1f;
	public float timeDilationTime = .2f;
	public float timeDilationTampOutTime = .1f;
	public float timeDilationRampInTime;
	
	public RampMethods timeDilationRampInStyle;
	public RampMethods timeDilationRampOutStyle = RampMethods.GEOMETRIC;
	
	public float timeDilationDurationNonKillScalar = 1;
	public float timeDilationDurationKillScalar = 1.33f;
	protected float currentTimeDilationDurationScalar = 1;

	[NonSerialized, HideInInspector]
	public float timeDilationTSPScalar = 1;
	public float timeDilationMinTspScalar = .75f;
	public RampMethods timeDilationTspScalarType = RampMethods.GEOMETRIC;

	protected bool hitTimeDilationStarted;
	protected float timeSinceDilationStarted;
	protected bool lastHitKilledTarget;
	
	protected float prevTimeScale = 1;
	
	public static float TweenValues(float start, float end, float progress, RampMethods method)
	{
		switch (method)
		{
			case (RampMethods.LINEAR):
				return Mathf.Lerp(start, end, progress);
			case (RampMethods.GEOMETRIC):
				// GEOMETRIC squares the progress, so halfway covers a quarter of the distance: 0
				// to 1 at 0.5 gives 0.25.
				return Mathf.Lerp(start, end, progress*progress);
			default:
				Debug.LogError("JetPackMoves encountered an unknown tweening type");
				return Mathf.Lerp(start, end, progress);
		
		}
	}

	public StatCharacterJaltaria OwnerJaltaria
	{
		get
		{
			// This is null when the owner is not a StatCharacterJaltaria.
			return Owner as StatCharacterJaltaria;
		}
	}	

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// The group is cleared only if this weapon's dilation is still running.
		if (hitTimeDilationStarted)
		{
			TimeScaleManager.ClearTimeScale(TimeScaleGroup.JetpackHit);
		}
	}

	public void StartTimeDilation(bool hitKilledTarget, float durationMultiplier = 1)
	{
		lastHitKilledTarget = hitKilledTarget;
		currentTimeDilationDurationScalar = durationMultiplier;

		// The kill flag and the multiplier are kept even when the pool is too low. The cost is
		// subtracted after this check in either case.
		if (OwnerJaltaria.timeSlowPool.IntValue >= (stats as StatWeaponJaltaria).timeSlowPoolCost.IntValue)
		{
			timeSinceDilationStarted = 0;
			hitTimeDilationStarted = true;
			
			prevTimeScale = TimeScaleManager.GetTimeScale(TimeScaleGroup.JetpackHit);
			
			float slowPercent = ((float)OwnerJaltaria.timeSlowPool.IntValue) / ((float)(OwnerJaltaria.timeSlowPool as StatBase.StatIntValueWithMax).MaxValue.IntValue);
			
			// A pool of 50 out of 100 with GEOMETRIC gives 0.75 + 0.25*0.25 = 0.8125.
			timeDilationTSPScalar = TweenValues(timeDilationMinTspScalar, 1f, slowPercent, timeDilationTspScalarType);
		}

		OwnerJaltaria.timeSlowPool.SetIntValue(OwnerJaltaria.timeSlowPool.IntValue - (stats as StatWeaponJaltaria).timeSlowPoolCost.IntValue);
	}
	
	protected virtual void ProcessTimeDilation()
	{
		// Skipped while Time.timeScale is 0. Unscaled time keeps the phases in real seconds
		// despite the slow.
		if (hitTimeDilationStarted && Time.timeScale > 0)
		{
			timeSinceDilationStarted += Time.unscaledDeltaTime;
			
			// With the 0.8125 above and a timeDilationScale of 0.1, this gives 1 - 0.9*0.8125 =
			// 0.26875.
			float curTargetTimeScale = Mathf.Lerp(1, timeDilationScale, Mathf.Clamp(timeDilationTSPScalar, 0, 1));
			
			float trueRampInTime = timeDilationRampInTime;
			float trueSlowTime = timeDilationTime;
			float trueRampOutTime = timeDilationTampOutTime;

			if (lastHitKilledTarget)
			{
				trueRampInTime *= timeDilationDurationKillScalar;
				trueSlowTime *= timeDilationDurationKillScalar;
				trueRampOutTime *= timeDilationDurationKillScalar;
			}
			else
			{
				trueRampInTime *= timeDilationDurationNonKillScalar;
				trueSlowTime *= timeDilationDurationNonKillScalar;
				trueRampOutTime *= timeDilationDurationNonKillScalar;
			}

			// The durations are rebuilt every frame. With the defaults, a kill gives a hold of
			// 0.2*1.33 = 0.266 s and a ramp-out of 0.133 s.
			trueRampInTime *= currentTimeDilationDurationScalar;
			trueSlowTime *= currentTimeDilationDurationScalar;
			trueRampOutTime *= currentTimeDilationDurationScalar;	

			// A zero ramp-in or ramp-out fails its strict comparison, so that branch and its
			// division are skipped.
			if (timeSinceDilationStarted<trueRampInTime)
			{
				float progress = timeSinceDilationStarted/trueRampInTime;
				
				TimeScaleManager.SetTimeScale(TweenValues(prevTimeScale, curTargetTimeScale, progress, timeDilationRampInStyle), TimeScaleGroup.JetpackHit);
			}
			else if (timeSinceDilationStarted<trueRampInTime+trueSlowTime)
			{
				TimeScaleManager.SetTimeScale(curTargetTimeScale, TimeScaleGroup.JetpackHit);
			}
			else if (timeSinceDilationStarted<trueRampInTime+trueSlowTime+trueRampOutTime)
			{
				float progress = (timeSinceDilationStarted-(trueRampInTime+trueSlowTime))/trueRampOutTime;
				TimeScaleManager.SetTimeScale(TweenValues(curTargetTimeScale, prevTimeScale, progress, timeDilationRampOutStyle), TimeScaleGroup.JetpackHit);
			}
			else
			{
				// After the last phase the group is cleared, and the effect stops until the next
				// StartTimeDilation.
				TimeScaleManager.ClearTimeScale(TimeScaleGroup.JetpackHit);
				hitTimeDilationStarted = false;
			}
		}
	}
	
	protected override void Update()
	{
		base.Update();

		ProcessTimeDilation();
	}
}
