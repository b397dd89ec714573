using UnityEngine;

/// <summary>
/// Marks a bot as an objective of the mission. A BotFactory with removeBotObjective takes the
/// mark off the bots it spawns.
/// </summary>
public class Objective : MonoBehaviour
{
}
