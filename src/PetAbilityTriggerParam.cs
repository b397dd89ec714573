using System;

/// <summary>
/// A named value that tunes a pet ability's trigger (PetAbility.triggerParams).
/// </summary>
[Serializable]
public class PetAbilityTriggerParam
{
	public string name;
	public float value;
}
