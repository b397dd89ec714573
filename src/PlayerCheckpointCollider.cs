/*
 * Raises a static enter or exit event with its own transform when a collider tagged Player enters
 * this trigger; isEntry chooses which event fires.
 */
using UnityEngine;

public class PlayerCheckpointCollider : MonoBehaviour {
	
	public bool isEntry = true;
	
  	public delegate void OnPlayerEventHandler(Transform thisTransform);
	public static event OnPlayerEventHandler OnPlayerEnter;
    public static event OnPlayerEventHandler OnPlayerExit;
	
	
	public void OnTriggerEnter (Collider other) {
		
		Debug.Log("OnTriggerEnter");
		
		 if(other.tag=="Player")
		{
			// With no subscribers the event is null, so nothing fires.
			if(isEntry && OnPlayerEnter != null)
			{
				OnPlayerEnter(transform);
			}else if(!isEntry && OnPlayerExit != null)
			{
				OnPlayerExit(transform);
			}
		}
	}

}
