/*
 * When the bot dies in phase 1, it opens the doors of the enclosing level segment before running
 * the normal death handling.
 */
using UnityEngine;

public class AlarmBotController : NPCController
{
    protected override void Died()
    {
        if (CurrentPhase == 1) {
            LevelSegment parentSegment = gameObject.GetComponentInParent<LevelSegment>();
            if (parentSegment != null) {
                parentSegment.OpenDoors();
            }
        }

        base.Died();
    }
}
