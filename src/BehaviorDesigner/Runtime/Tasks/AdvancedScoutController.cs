/*
 * Extends the scout with a second NPC that hangs under it on a rope and is later released as a
 * mine. Init spawns that bot once through the factory, or re-inits the one it already holds. It
 * then turns off the bot's trigger, parents it to an attachment offset below a socket and sets its
 * gravity modifier to -1. Update pins the bot in place and moves the rope ends each frame.
 * DropMine runs on death or from a behavior tree task. It moves the bot into the world, turns its
 * trigger and AI back on, fires its first weapon and drops the reference that HasDroppedMine
 * tests.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class AdvancedScoutController : ScoutController
{
    public Transform droppedBotPrefab;
    /// <summary>
    /// Holds the hanging bot, and is null once it has been dropped. HasDroppedMine therefore also
    /// reads true when Init never spawned a bot.
    /// </summary>
    protected NPCController droppedBotInst;
    /// <summary>
    /// This is the CUSTOM2 socket, or the scout's own transform when that socket is not found.
    /// </summary>
    protected Transform hangingParent;
    protected Transform hangingAttachment;

    public Transform ropeParent;
    public Transform ropeTop;
    public Transform ropeBottom;

    /// <summary>
    /// Local distance below the hanging parent at which the attachment is placed.
    /// </summary>
    public float droppedBotHangDistance = 0.5f;

    protected override bool IsAdvancedScout => true;

    public bool HasDroppedMine => (droppedBotInst == null);

    public override void Init() {
        base.Init();

        // Without a factory or a prefab, no bot is spawned and none of the hanging setup runs.
        if (factory != null && droppedBotPrefab != null) {
            if (droppedBotInst == null) {
                // A bot is spawned only on the first Init. Later Init calls re-init the held
                // instance instead.
                Transform spawnedDroppedBot = GameObjectFactory.SpawnGameObject(droppedBotPrefab, FactoryPoolGroup.Bots);
                factory.HandleGameObjectSpawned(spawnedDroppedBot, null);
                // If the prefab has no NPCController this stays null, and the hanging setup below
                // is skipped.
                droppedBotInst = spawnedDroppedBot.GetComponent<NPCController>();
            } else {
                // Reuse the previously spawned npc
                droppedBotInst.Init();
            }

            if (droppedBotInst != null) {
                TriggerState triggerState = droppedBotInst.GetComponentInChildren<TriggerState>();
                // The trigger stays off while the bot hangs. DropMine turns it back on.
                if (triggerState != null) triggerState.triggerEnabled = false;

                // The attachment is created only once and then reused, so repeated Init calls do
                // not stack extra objects.
                if (hangingAttachment == null) {
                    hangingParent = SceneUtils.GetSocket(transform, Socket.CUSTOM2);
                    if (hangingParent == null) hangingParent = transform;
                    GameObject attachmentObj = new GameObject("HangingAttachment");
                    hangingAttachment = attachmentObj.transform;
                    hangingAttachment.SetParent(hangingParent, false);
                    hangingAttachment.localPosition = new Vector3(0, -droppedBotHangDistance, 0);
                    hangingAttachment.localRotation = Quaternion.identity;
                    hangingAttachment.localScale = Vector3.one;
                    // Turns the attachment -90 degrees about its own up axis. The hung bot takes
                    // this orientation because its local rotation is reset to identity.
                    hangingAttachment.Rotate(Vector3.up, -90f, Space.Self);
                }

                droppedBotInst.transform.SetParent(hangingAttachment, false);
                droppedBotInst.transform.localPosition = Vector3.zero;
                droppedBotInst.transform.localRotation = Quaternion.identity;
                droppedBotInst.ClearVelocity(false);
                // This -1 modifier is kept for as long as the bot hangs. DropMine sets it to 0.
                droppedBotInst.GravityMultMod = -1;

                // The held bot starts with the scout's AI state. The EnableAI override below
                // forwards later changes.
                droppedBotInst.EnableAI(IsAIEnabled, true);

                if (ropeParent != null) ropeParent.gameObject.SetActive(true);
                if (ropeTop != null && hangingParent != null) ropeTop.position = hangingParent.position;
                if (ropeBottom != null) ropeBottom.position = hangingAttachment.position;
            }
        }
    }

    protected override void Update()
    {
        base.Update();

        if (droppedBotInst != null) {
            // These values are reapplied every frame, so any movement the held bot's own update
            // applies is undone and it stays on the attachment.
            droppedBotInst.transform.localPosition = Vector3.zero;
            droppedBotInst.transform.localRotation = Quaternion.identity;
            droppedBotInst.ClearVelocity(false);
            droppedBotInst.GravityMultMod = -1;
        }
        if (hangingParent != null && animController != null) {
            // Copies the animated body's world rotation onto the hanging parent. When no socket
            // was found, the hanging parent is the scout's own transform.
            hangingParent.rotation = animController.transform.rotation;
        }
        // The rope ends are only updated while the rope is shown. DropMine hides the rope.
        if (ropeParent != null && ropeParent.gameObject.activeInHierarchy) {
            if (ropeTop != null && hangingParent != null) ropeTop.position = hangingParent.position;
            if (ropeBottom != null && hangingAttachment != null) ropeBottom.position = hangingAttachment.position;
        }
    }

    protected override void Died()
    {
        // Base death runs first, and the mine is released after it.
        base.Died();

        if (droppedBotInst != null) {
            DropMine();
        }
    }

    public void DropMine() {
        if (droppedBotInst != null) {
            // Keeps the world pose while reparenting to the scout's parent, so the bot stays where
            // it hung but stops following the scout.
            droppedBotInst.transform.SetParent(transform.parent, true);
            droppedBotInst.transform.localRotation = Quaternion.identity;
            droppedBotInst.UpdateFacingDirection(null);
            TriggerState triggerState = droppedBotInst.GetComponentInChildren<TriggerState>();
            if (triggerState != null) triggerState.triggerEnabled = true;
            droppedBotInst.GravityMultMod = 0;
            // AI is turned on here whatever the scout's AI state is.
            droppedBotInst.EnableAI(true, true);
            droppedBotInst.FireWeapon(0);
            // Clearing the reference marks the drop as done. Later calls only hide the rope until
            // Init supplies a new bot.
            droppedBotInst = null;
        }

        if (ropeParent != null) ropeParent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Forwards AI and renderer state to the held bot so it follows the scout's state. Once
    /// dropped, the bot no longer receives these changes.
    /// </summary>
    public override void EnableAI(bool aiEnabled, bool rendererEnabled, bool instantDisable = true) {
        base.EnableAI(aiEnabled, rendererEnabled, instantDisable);

        if (droppedBotInst != null) {
            droppedBotInst.EnableAI(aiEnabled, rendererEnabled, instantDisable);
        }
    }
}

namespace BehaviorDesigner.Runtime.Tasks {
    [TaskCategory("NPCController/AdvancedScout")]
    public class AdvancedScoutHasDroppedMine : AdvancedScoutBotAction
    {
        public override TaskStatus ExecuteAction(AdvancedScoutController advScoutBot) {
            if (!advScoutBot.HasDroppedMine)
                return TaskStatus.Failure;
            return TaskStatus.Success;
        }
    }

    [TaskCategory("NPCController/AdvancedScout")]
    public class AdvancedScoutDropMine : AdvancedScoutBotAction
    {
        public override TaskStatus ExecuteAction(AdvancedScoutController advScoutBot) {
            // Fails when the mine is already gone, so each held bot is dropped at most once.
            if (!advScoutBot.HasDroppedMine) {
                advScoutBot.DropMine();
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
