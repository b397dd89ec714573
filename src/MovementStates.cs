/// <summary>
/// The names some callers use for NPCController movement states; they are values of
/// NPCController.NPCMovementState (all three mean no movement order).
/// </summary>
public static class MovementStates
{
	public const NPCController.NPCMovementState STOPPED = NPCController.NPCMovementState.STOPPED;
	public const NPCController.NPCMovementState INACTIVE = NPCController.NPCMovementState.INACTIVE;
}
