/*
 * Per-spawn navigation points for the dark jet boss, read via MySpawnMetaData.
 */
using UnityEngine;

public class DarkJetSpawnMetaData : BotSpawnMetaData
{
    public NavPoint idleArea;

    public NavPoint dashFlurryArea;
    public NavPoint[] dashFlurryStartGroundPoints;
    public NavPoint[] dashFlurryStartAirPoints;
    public NavPoint[] dashFlurryEndPoints;

    public NavPoint meteorSlamStartPoint;

    /// <summary>
    /// Source of dodge destinations in GetDodgeEndPos.
    /// </summary>
    public NavPoint dodgeArea;
}
