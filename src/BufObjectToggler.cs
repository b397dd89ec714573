/*
 * Enables the listed Behaviours and activates the listed GameObjects on apply, and reverses both
 * on removal; interval ticks do nothing.
 */
using UnityEngine;

// Toggles visuals
public class BufObjectToggler : BufBase
{
	public Object[] objectsToToggle;
	
	public override void Apply( BufBaseState state, bool everApplied )
	{
		if ( objectsToToggle == null )
		{
			return;
		}
		
		foreach ( Object theObject in objectsToToggle )
		{
			// Unity's null comparison also skips destroyed objects, and entries that are neither a
			// Behaviour nor a GameObject are ignored.
			if ( theObject != null )
			{
				if ( theObject is Behaviour )
				{
					( theObject as Behaviour ).enabled = true;
				}
				else if ( theObject is GameObject )
				{
					( theObject as GameObject ).SetActive( true );
				}
			}
		}
	}
	
	public override void ApplyInterval( BufBaseState state, float percentNow, float percentPrev ) { }
	
	public override void Remove( BufBaseState state, float percent, bool final )
	{
		if ( objectsToToggle == null )
		{
			return;
		}
		
		foreach ( Object theObject in objectsToToggle )
		{
			// Removal always sets the off state, whatever state the object had before Apply.
			if ( theObject != null )
			{
				if ( theObject is Behaviour )
				{
					( theObject as Behaviour ).enabled = false;
				}
				else if ( theObject is GameObject )
				{
					( theObject as GameObject ).SetActive( false );
				}
			}
		}
	}
}
