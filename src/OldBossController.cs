using UnityEngine;
using System;

public class OldBossController : BossController
{	
	[HideInInspector]
	public Vector2 playerVectorPolar;
	[HideInInspector]
	public bool IsPlayingIntro = true;
	[HideInInspector]
	public Vector2 aimVector = Vector2.zero;
	[HideInInspector]
	public Vector2 aimVectorPolar = Vector2.zero;
	
	public override bool IsLookingAtCombatTarget
	{
		get
		{
			// Both vectors are unit length, so the dot product is the cosine of the angle between
			// them. For example, a peripheralVisionDot of 0.5 accepts targets within 60 degrees of
			// forward.
			return Vector3.Dot((combatTarget.Center - Center).normalized, transform.forward)  > peripheralVisionDot;
		}
	}
	
	public override Vector3 Center
	{
		get
		{
			var newLoc = transform.position;			
			// Raised from the pivot by the collider's half height. The x and z coordinates stay at
			// the transform position.
			return new Vector3(newLoc.x, transform.position.y + GetComponent<Collider>().bounds.extents.y, transform.position.z);
		}
	}
	
	public void CalculateAim()
	{		
		// Calculate aim towards target in polar co-ordinates.
		Vector3 playerVector = (CombatTarget.transform.position - Center).normalized; // Direction to player
		
		aimVector = MathUtils.ConvertToPolar(playerVector); // Convert aim to polar
		Vector3 rotation = MathUtils.ConvertToPolar(transform.forward);
		
		// Calculate aim using local coordinates
		float angle = aimVector.x - rotation.x;
		
		// Converts an angle from world coordinates to be within -3.14f to 3.14f or -180 to 180
		if (angle < -Mathf.PI)
		{
			angle += Mathf.PI * 2;
		}
		else if (angle > Mathf.PI)
		{
			angle -= Mathf.PI * 2;
		}
		
		playerVectorPolar.x = angle;
		playerVectorPolar.y = playerVector.y;
		
		// No blending while firing or when react blending is disabled
		if(!UpdateReactBlend || Posture == CharacterPosture.FIRE_BUILD_UP || Posture == CharacterPosture.FIRING || Posture == CharacterPosture.FIRE_EXIT)
			return;
		
		// Steps towards the aiming vector, limited by the rotation speed parameter
		if(limitReactBlendByRotationSpeed == false)
		{
			aimVectorPolar.x = angle;
			aimVectorPolar.y = playerVector.y;
			return;
		}
		
		// A fixed step per call, with no deltaTime, so the turn rate depends on frame rate. A
		// rotationSpeed of 160 gives 0.1 per Update.
		float mod = Stats.rotationSpeed.FloatValue * 0.000625f;
		
		// Snaps to the target when within one step, so the value does not overshoot back and
		// forth.
		if(aimVectorPolar.x < playerVectorPolar.x - mod)
			aimVectorPolar.x += mod;
		else if(aimVectorPolar.x > playerVectorPolar.x + mod)
			aimVectorPolar.x -= mod;
		else
			aimVectorPolar.x = playerVectorPolar.x;
		
		// The same step is applied to y, which is the height component of the unit direction, not
		// an angle.
		if(aimVectorPolar.y < playerVectorPolar.y - mod)
			aimVectorPolar.y += mod;
		else if(aimVectorPolar.y > playerVectorPolar.y + mod)
			aimVectorPolar.y -= mod;
		else
			aimVectorPolar.y = playerVectorPolar.y;
	}
	
	public override void OnPostureTransitionComplete()
	{
		if(animController != null)
		{
			// Only layer 0 is read. animInfo[0] assumes at least one clip is playing on that
			// layer.
			animInfo = animController.GetCurrentAnimatorClipInfo(0); // returns info about current animation
			
			// Align the rotation with the turn animation that just finished
			bool animL90 = animInfo[0].clip.name.Contains("L90");
			bool animL180 = animInfo[0].clip.name.Contains("L180");
			bool animR90 = animInfo[0].clip.name.Contains("R90");
			bool animR180 = animInfo[0].clip.name.Contains("R180");
			
			Vector3 rotation = transform.rotation.eulerAngles;
			if(animL90)
			{
				rotation.y -= 90f;
				aimVectorPolar = Vector2.zero;
			}
			else if(animL180)
			{
				rotation.y -= 180f;
				aimVectorPolar = Vector2.zero;
			}
			else if(animR90)
			{
				rotation.y += 90f;
				aimVectorPolar = Vector2.zero;
			}
			else if(animR180)
			{
				rotation.y += 180f;
				aimVectorPolar = Vector2.zero;
			}
			
			transform.rotation = Quaternion.Euler(rotation);
		}
		
		// Set before CalculateAim and the base call, so both see COMBAT as the target posture.
		TargetPosture = CharacterPosture.COMBAT; // Must go back to combat after transitioning to.
		
		CalculateAim();
		IsPlayingIntro = false;
		base.OnPostureTransitionComplete();
	}
	
	protected override void Update()
	{
		base.Update();
		
		if (HasCombatTarget)
		{
			CalculateAim();
			
			if(animController != null)
			{				
				// These strings must match the parameter names in the animator controller.
				animController.SetFloat("AimBlendXPolar", aimVectorPolar.x);
				animController.SetFloat("AimBlendYPolar", aimVectorPolar.y);
				
				animController.SetFloat("PlayerPolarX", playerVectorPolar.x);
				animController.SetFloat("PlayerPolarY", playerVectorPolar.y);
			}
		}
	}
}
