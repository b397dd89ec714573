using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Handles spawning off vfx at the target player.
/// </summary>
public class BufVfxJaltaria : BufVFX
{
	private PlayerController playerToAttachTo;

	private List<Transform> vfxToAttach = new List<Transform>();

	public override void Apply( BufBase.BufBaseState baseState, bool everApplied )
	{
		BufVFXState _state = baseState as BufVFXState;
		
		if ( _state != null && !everApplied )
		{
			Remove( baseState, 1, true );
			
			Transform vfx = CreateVfx( _state );
			
			// No vfx for this.
			if ( vfx == null )
			{
				return;
			}

			// A pending batch for a different player is attached before the target is replaced.
			PlayerController player = _state.statGO.GetComponentInParent<PlayerController>();

			if ( this.vfxToAttach.Count > 0 && player != this.playerToAttachTo )
			{
				CancelInvoke( "AttachVfxRenderers" );
				AttachVfxRenderers();
			}

			this.playerToAttachTo = player;

			if ( this.playerToAttachTo != null )
			{
				this.vfxToAttach.Add( vfx );

				// Only the first queued vfx schedules the attach. Vfx queued within the next 0.05
				// s join the same batch.
				if ( this.vfxToAttach.Count == 1 )
				{
					Invoke( "AttachVfxRenderers", .05f );
				}
			}
		}
	}

	/// <summary>
	/// Attaches every renderer in the batch, including ones on inactive children, then resets the
	/// batch. Without a player the batch is dropped.
	/// </summary>
	private void AttachVfxRenderers()
	{
		if ( this.playerToAttachTo != null )
		{
			foreach ( Transform vfx in this.vfxToAttach )
			{
				Renderer[] renderers = vfx.GetComponentsInChildren<Renderer>( true );
				
				foreach ( Renderer rend in renderers )
				{
					this.playerToAttachTo.AttachRenderer( rend );
				}
			}
		}

		this.playerToAttachTo = null;
		this.vfxToAttach.Clear();
	}
}
