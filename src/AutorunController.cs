/*
 * Replays recorded movement packets through a PlayerController's jetpacks while keeping that
 * controller's own update switched off. InitFromPlayerController must run first, because it stores
 * the controller that later packets drive. Each new packet that changes state or velocity then
 * fires either the basic jetpack or the super jetpack.
 */
using UnityEngine;

public class AutorunController : GhostController 
{
    private PlayerController playerController;

    public void InitFromPlayerController(PlayerController pc)
    {
        // The player's own update is switched off here, and Update switches it off again every
        // frame.
        pc.okToUpdate = false;
        playerController = pc;
        animController = pc.animController;
    }

    protected override void NewPastPacket(NetMovement.SavedMovementPacket oldPacket, NetMovement.SavedMovementPacket newPacket)
    {
        base.NewPastPacket(oldPacket, newPacket);
        
        NetMovement.MovementState newState = (NetMovement.MovementState)newPacket.state;

        //surpress packets that are 'contiguous' (i.e. same state and direction)
        if (oldPacket != null && (int)newState == oldPacket.state &&  newPacket.velocity == oldPacket.velocity)
            return;

        // Only NORMAL and SUPERJETPACK packets trigger anything here; other states are ignored.
        if (newState == NetMovement.MovementState.NORMAL)
        {
            // The packet velocity becomes the swipe direction before the jetpack fires.
            playerController.lastSwipeDirection = newPacket.velocity;
            playerController.JetPackBasic.FireWeapon();
        }
        else if (newState == NetMovement.MovementState.SUPERJETPACK)
        {
            playerController.lastSwipeDirection = newPacket.velocity;
            var superJet = playerController.JetPackSuper;
            superJet.FireWeapon();
            // Charge-up is finished right after firing, in the same packet step.
            superJet.FinishChargeUp();
        }
    }

    protected override void Update()
    {        
        playerController.okToUpdate = false;
        base.Update();
    }
}
