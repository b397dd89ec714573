/*
 * Task that asks the drill boss to fire a random number of spikes between minSpikes and maxSpikes.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
	using UnityEngine;
	
	[TaskCategory("NPCController/HeliChopper")]
	public class MegaDrillTriggerSpikes : MegaDrillBossAction
	{		
		public SharedInt minSpikes = 1;
		public SharedInt maxSpikes = 5;
		
		public override TaskStatus ExecuteAction(MegaDrillBotController megaDrill)
		{
			megaDrill.TriggerSpikes(minSpikes.Value, maxSpikes.Value);

			// Inactive makes the base OnUpdate report Success.
			return TaskStatus.Inactive;
		}
	}
}
