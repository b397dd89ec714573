/*
 * Action that reads a named stat from the NPC's Stats and writes it as a float into a shared
 * variable. Integer stats are converted to float.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Gets a stat from the StatCharacter on the NPC")]
	public class GetCharacterStat : NPCAction
	{
		/// <summary>
		/// Defaults give an empty name and a zero output until the graph assigns them.
		/// </summary>
		public SharedString statName = (SharedString)string.Empty;
		public SharedFloat statValue = (SharedFloat)0f;
		
		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			
			if(npcController.Stats == null){
				return TaskStatus.Failure;
			}
			
			StatBase.StatValue temp = npcController.Stats.GetStatValue(statName.Value);
			
			// A null or other stat type matches neither branch and fails, leaving statValue
			// unchanged.
			if(temp is StatBase.StatFloatValue){
				statValue.Value = (temp as StatBase.StatFloatValue).FloatValue;
			} else if(temp is StatBase.StatIntValue){
				// Example: an int stat of 7 is stored as 7.0.
				statValue.Value = (float)(temp as StatBase.StatIntValue).IntValue;
			} else {
				return TaskStatus.Failure;
			}
			
			return TaskStatus.Success;
		}
	}
}
