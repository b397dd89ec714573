/*
 * Asks the NPC controller for an attack location for the given weapon slot, passing along the
 * configured parameter list, and stores it in a shared Vector3 only when one is found. Success
 * means a location was found; otherwise the task fails and the output keeps its previous value.
 */
using UnityEngine;
using System.Collections.Generic;


namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Selects an attack location for a specified weapon slot. Returns Success if location acquired.")]
	public class SelectAttackLocation : NPCAction
	{
		[Tooltip("This is the weapon slot that the attack location should be for.")]
		public SharedInt weaponSlot;

		[Tooltip("This is the variable to save the selected attack location to.")]
		public SharedVector3 outputVector;

		[Tooltip("This is the list of parameters to pass into the select attack location function")]
		public List<SharedVariable> parameters = new List<SharedVariable>();


		public override TaskStatus OnUpdate()
		{
			TaskStatus superResult = base.OnUpdate();
			if (superResult != TaskStatus.Success)
			{
				return superResult;
			}


			Vector3 attackLocation = outputVector.Value;
			// attackLocation is an out argument, so its value after the call comes from
			// SelectAttackLocation.
			var attackLocFound = npcController.SelectAttackLocation(weaponSlot.Value, out attackLocation, parameters);

			if (attackLocFound)
			{
				outputVector.SetValue(attackLocation);
			}
			return (attackLocFound ? TaskStatus.Success : TaskStatus.Failure);
		}
	}
}
