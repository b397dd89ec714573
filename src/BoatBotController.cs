/*
 * A distinct NPC type that adds nothing to NPCController's behavior.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class BoatBotController : NPCController
{
}
