/*
 * Starts a pet ability when applied and keeps restarting it on every Update while the buff is
 * active and the ability is ready but not running; Remove clears the flag that drives this.
 */
using UnityEngine;

public class BufExecutePetAbility : BufBase
{
	public PetAbility petAbility;
	protected bool shouldAbilityBeActive = false;

	public bool pollAbilityWhileReady = true; 

	public override void FromJSON(JSONObject bufJSON, bool fetchingStats = false)
	{
		// Stored under the key pollAbility, and defaults to true when that key is absent.
		pollAbilityWhileReady = JsonUtils.GetFieldBoolFromJSON(bufJSON, "pollAbility", true);
		base.FromJSON(bufJSON, fetchingStats);
	}

	public override JSONObject ToJSON()
	{
		JSONObject data = base.ToJSON();
		data.AddField("pollAbility", pollAbilityWhileReady);
		return data;
	}
		
	public override void Apply(BufBaseState baseState, bool everApplied)
	{
		// Set before the check, so Update retries later if the ability is not ready now.
		shouldAbilityBeActive = true; 
		if (petAbility != null && petAbility.AbilityReady && !petAbility.AbilityActive)
		{
			petAbility.StartExecution();
		}
	}

	public override void ApplyInterval(BufBaseState state, float percentNow, float percentPrev)
	{
		shouldAbilityBeActive = true;
	}

	public override void Remove(BufBaseState state, float percent, bool final)
	{
		shouldAbilityBeActive = false;
	}


	public void Update()
	{
		if(shouldAbilityBeActive && petAbility != null && !petAbility.AbilityActive && petAbility.AbilityReady)
		{
			petAbility.StartExecution();
		}
	}
}
