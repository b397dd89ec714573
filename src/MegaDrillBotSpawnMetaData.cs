/*
 * Drill boss metadata that adds spike activators and an optional enrage activator.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MegaDrillBotSpawnMetaData : DrillBotSpawnMetaData 
{
	public ActivationManager[] spikeActivationManagers;
	public ActivationManager enrageActivationManager;
}
