/*
 * Moves entities around a graph of nodes joined by spline links. When an entity with no
 * controlling node enters a node's trigger, the node takes control, sends it along its first
 * outgoing link, and pulls it into place each frame through movementMod, a CharacterController or
 * a direct position write. A swipe picks the link whose first leg points closest to the swipe on
 * screen. The entity then follows that link's spline, and on arrival the far node either takes
 * control or releases it with a velocity. Each link is stored on its start node and registered in
 * its end node's incoming list. Nodes share one static set of targets already struck, so the
 * player's jetpack volume can force-hit enemies during movement.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Xft;

/// <summary>
/// Directed spline edge between two nodes. The start node serializes it in outgoingLinks; the end
/// node only lists it in IncomingLinks, which is rebuilt at runtime. Travel is allowed in either
/// direction.
/// </summary>
[System.Serializable]
public class EntityMovementLink 
{
    [SerializeField]
    protected EntityMovementNode startNode;
    [SerializeField]
    protected EntityMovementNode endNode;
    /// <summary>
    /// Total spline length, read from the last segment's Dist; valid only after UpdateSpline has
    /// run.
    /// </summary>
    protected float splineDistance;
    protected Spline spline = new Spline();
    [SerializeField]
    protected List<Transform> intermediateNodes = new List<Transform>();
    /// <summary>
    /// Reused buffer: FlatNodesList clears and refills this same list on every read, so a list held
    /// from an earlier read changes on the next one.
    /// </summary>
    protected List<Transform> flatNodesList = new List<Transform>();

    /// <summary>
    /// Built lazily on first read. Once built it is not rebuilt here, so node movement is only
    /// picked up by an explicit UpdateSpline call.
    /// </summary>
    public Spline Spline
    {
        get
        {
            if(!IsSplineSetup)
            {
                UpdateSpline();
            }

            return spline;
        }
    }

    public float SplineDistance
    {
        get
        {
            if(!IsSplineSetup)
            {
                UpdateSpline();
            }

            return splineDistance;
        }
    }

    public EntityMovementNode StartNode { get { return startNode; } set { startNode = value; } }

    public EntityMovementNode EndNode 
    { 
        get { return endNode; }
        // Keeps the incoming list in step with endNode: the link is removed from the old end node
        // and added to the new one. Setting the same node again does nothing.
        set 
        {
            if(endNode != value)
            {
                if(endNode != null)
                {
                    endNode.IncomingLinks.Remove(this);
                }

                endNode = value;

                if(endNode != null)
                {
                    endNode.IncomingLinks.Add(this);
                }
            }            
        }
    }    

    public List<Transform> IntermediateNodes
    {
        get { return intermediateNodes; }
    }

    public List<Transform> FlatNodesList
    {
        get 
        {
            flatNodesList.Clear();

            flatNodesList.Add(startNode.transform);
            for (int i = 0; i < intermediateNodes.Count; i++)
            {
                if (intermediateNodes[i] != null)
                {
                    flatNodesList.Add(intermediateNodes[i]);
                }
            }
            flatNodesList.Add(endNode.transform);

            return flatNodesList; 
        }
    }
        
    public bool IsValid
    {
        get { return startNode != null && endNode != null; }
    }

    public bool IsSplineSetup
    {
        get { return spline.Segments.Count > 0; }
    }

    /// <summary>
    /// Rebuilds control points from start through non-null intermediates to end and caches the
    /// length. Invalid links keep their previous spline.
    /// </summary>
    public void UpdateSpline()
    {
        if(!IsValid)
        {
            return;
        }

        Vector3 deltaDirection = endNode.transform.position - startNode.transform.position;

        spline.Clear();
        spline.AddControlPoint(startNode.transform.position, startNode.transform.forward);
        for (int i = 0; i < intermediateNodes.Count; i++)
        {
            if (intermediateNodes[i] != null)
            {
                spline.AddControlPoint(intermediateNodes[i].transform.position, intermediateNodes[i].transform.forward);
            }
        }
        spline.AddControlPoint(endNode.transform.position, endNode.transform.forward);
        // Adds a point just past the end node along the straight start-to-end offset, so the end
        // node is not the final control point. Example: start at (0,0,0) and end at (10,0,0) give
        // an extra point at (10.25,0,0).
        spline.AddControlPoint(endNode.transform.position + deltaDirection * 0.025f, endNode.transform.forward);        
        spline.RefreshSpline();

        splineDistance = spline.Segments[spline.Segments.Count-1].Dist;

        return;
    }

    /// <summary>
    /// normalizedTime runs from 0 at the start node to 1 at the end node, matching how the node's
    /// transitionPerc is driven.
    /// </summary>
    public Vector3 GetPositonAlongSpline(float normalizedTime)
    {
        if(!IsValid)
        {
            return startNode.transform.position;
        }

        if(!IsSplineSetup)
        {
            UpdateSpline();
        }

        return spline.InterpolateByLen(normalizedTime);
    }

    /// <summary>
    /// Returns the on-screen direction of the first leg leaving fromNode, using the entity's
    /// CameraVolumeController. From the start node that leg goes to the first non-null
    /// intermediate, from the end node to the last one, and to the opposite node if there are none.
    /// A node not on this link gives Vector2.zero. Example: intermediates [null, A, B] give A from
    /// the start node and B from the end node.
    /// </summary>
    public Vector2 DirToNextNode(EntityMovementNode fromNode, EntityController entity)
    {
        if (fromNode == startNode)
        {
            Transform nextNode = endNode.transform;
            // Walks backwards so the last assignment is the lowest-index non-null node.
            for(int i = intermediateNodes.Count - 1; i >= 0; i--)
            {
                if(intermediateNodes[i] != null)
                {
                    nextNode = intermediateNodes[i];
                }
            }
            return entity.CameraVolumeController.GetScreenMoveDir((nextNode.position - fromNode.transform.position).normalized);
        }
        else if(fromNode == endNode)
        {
            Transform nextNode = startNode.transform;
            for(int i = 0; i < intermediateNodes.Count; i++)
            {
                if(intermediateNodes[i] != null)
                {
                    nextNode = intermediateNodes[i];
                }
            }
            return entity.CameraVolumeController.GetScreenMoveDir((nextNode.position - fromNode.transform.position).normalized);
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Unsigned angle in degrees, 0 to 180, between dir and the link's first leg from fromNode.
    /// </summary>
    public float AngleToNextNode(EntityMovementNode fromNode, EntityController entity, Vector2 dir)
    {
        Vector2 nextDir = DirToNextNode(fromNode, entity);

        return Vector2.Angle(dir, nextDir);
    }

    public EntityMovementNode GetOtherNode(EntityMovementNode fromNode)
    {
        if(fromNode == startNode)
        {
            return endNode;
        }
        else if(fromNode == endNode)
        {
            return startNode;
        }

        return null;
    }

    /// <summary>
    /// The serialized endNode does not pass through the EndNode setter, and incomingLinks is not
    /// serialized. Each node's Start calls this for its outgoing links to rebuild the end nodes'
    /// incoming lists; the Contains check stops duplicates on repeated calls.
    /// </summary>
    public void EnsureIncomingLinkReference()
    {
        if(endNode != null && endNode.IncomingLinks.Contains(this) == false)
        {
            endNode.IncomingLinks.Add(this);
        }
    }
}

/// <summary>
/// The EntityMovementNode governs how complex entity movement works for entities that have it enabled.
/// Any Entities that come within the trigger on this node without an entity already in control will
/// be set as the entity in control. All controlled entities will then lerp to the position of this node over a period of time. 
/// Once a player is locked onto the node, swiping or directional input will cause them to move onto other linked nodes depending on directionality and link availability. 
/// This provides players the ability to move around arbitrary nodes in the level, 
/// but still providing the fluidity of existing camera volume controller movements!
/// </summary>
[ExecuteInEditMode]
public class EntityMovementNode : MonoBehaviour
{
    /// <summary>
    /// Each one has Activate called on every TakeControl, including hand-offs arriving from other
    /// nodes.
    /// </summary>
    public Activatable[] activatorsOnControlled;

    /// <summary>
    /// When set, the player's jetpack volume targets are force-hit on each frame this node holds
    /// the player. The shared hitTargets set limits this to one hit per target between transition
    /// starts.
    /// </summary>
    public bool hitEnemiesDuringTransition;
    public bool useJetpackSpeed;

    /// <summary>
    /// When false, an entity arriving here over a link is released with a velocity scaled by
    /// releaseVelocityMult instead of being held.
    /// </summary>
    public bool canControl = true;
    public float releaseVelocityMult = 1.0f;

    public bool canTransitionToIncomingNodes = true;
    /// <summary>
    /// Maximum angle in degrees between a swipe and a link's first leg for that link to be chosen.
    /// </summary>
    public float transitionAngleThreshold = 60.0f;

    public bool fireDashVFXOnTransition = true;
    public bool releaseControlWhenHit = true;
    public bool releaseControlWhenDashing = true;

    /// <summary>
    /// Travel speed in units per second. TakeControl overwrites it with the caller's value, so a
    /// speed set at one node carries on along a chain of hand-offs.
    /// </summary>
    public float entityControlSpeed = 10.0f;
    float transitionSpeed = 1.0f;
    /// <summary>
    /// Position along activeLink, 0 at its start node and 1 at its end. It rises when this node is
    /// the start and falls otherwise.
    /// </summary>
    float transitionPerc = 0.0f;

    [SerializeField]
    protected List<EntityMovementLink> outgoingLinks = new List<EntityMovementLink>();
    protected List<EntityMovementLink> incomingLinks = new List<EntityMovementLink>();

    EntityController controlledEntity;
    Vector3 entityControlStartPos = Vector3.zero;
    /// <summary>
    /// Progress of the blend from entityControlStartPos to the target position after taking
    /// control; 1 means fully in place.
    /// </summary>
    float entityControlLerpInPerc = 0.0f;
    float entityControlLerpInSpeed = 10.0f;
    /// <summary>
    /// Non-null only on the node the entity is leaving, for the duration of the move; while set,
    /// swipes and new transitions are refused.
    /// </summary>
    EntityMovementLink activeLink = null;

    public EntityController ControlledEntity
    {
        get { return controlledEntity; }
        // Keeps the entity's back-reference in step: the old entity is detached only if it still
        // points here, and the new one is pointed here.
        protected set
        {
            if(controlledEntity != null && controlledEntity.ControllingMovementNode == this)
            {
                controlledEntity.ControllingMovementNode = null;
            }

            controlledEntity = value;

            if(controlledEntity != null && controlledEntity.ControllingMovementNode != this)
            {
                controlledEntity.ControllingMovementNode = this;
            }
        }
    }

    public List<EntityMovementLink> OutgoingLinks
    {
        get { return outgoingLinks; }
    }

    public List<EntityMovementLink> IncomingLinks
    {
        get { return incomingLinks; }
    }

    public EntityMovementLink ActiveLink
    {
        get { return activeLink; }
    }

    void Start()
    {
        for(int i = 0; i < outgoingLinks.Count; i++)
        {
            outgoingLinks[i].EnsureIncomingLinkReference();
        }
    }

    void OnDestroy()
    {
        ControlledEntity = null;
    }

    //HashSet used to store targets active for hit test assessment go here so we dont allocate a ton of them each frame
    static HashSet<StatBase> hitTargets = new HashSet<StatBase>();

    void Update()
    {
        // ExecuteInEditMode makes Update run in the editor too; movement only happens in play
        // mode.
        if(!Application.isPlaying)
        {
            return;
        }

        if(controlledEntity != null)
        {            
            // Starts as the entity's current position; myPosition becomes the target for this
            // frame.
            Vector3 desiredPosition = controlledEntity.transform.position;
            Vector3 myPosition = desiredPosition;

            if(activeLink != null)
            {
                bool transitionFinished = false;
                if(activeLink.StartNode == this)
                {
                    transitionPerc += transitionSpeed * Time.deltaTime;
                    if(transitionPerc >= 1.0f)
                    {
                        transitionPerc = 1.0f;
                        transitionFinished = true;
                    }
                }
                else
                {
                    transitionPerc -= transitionSpeed * Time.deltaTime;
                    if(transitionPerc <= 0.0f)
                    {
                        transitionPerc = 0.0f;
                        transitionFinished = true;
                    }
                }

                myPosition = activeLink.GetPositonAlongSpline(transitionPerc);

                if(transitionFinished)
                {
                    // On arrival the far node takes over if it can, which also releases this node.
                    // Otherwise the entity is released with a velocity along its last frame's
                    // movement.
                    EntityMovementNode otherNode = activeLink.GetOtherNode(this);
                    if(otherNode != null && controlledEntity != null)
                    {
                        if(otherNode.canControl)
                        {
                            otherNode.TakeControl(controlledEntity, entityControlSpeed);
                        }
                        else
                        {
                            // The direction is this frame's target minus the entity's position,
                            // scaled to entityControlSpeed, turned into screen space and
                            // multiplied by the arriving node's releaseVelocityMult.
                            controlledEntity.Velocity = controlledEntity.CameraVolumeController.GetScreenMoveDir((myPosition - desiredPosition).normalized * entityControlSpeed) * otherNode.releaseVelocityMult;

                            ReleaseControl();
                        }
                    }
                    else if(otherNode == null)
                    {
                        Debug.LogError("No other node found for entity movement node when finished!", gameObject);
                    }
                    else if(controlledEntity != null)
                    {
                        Debug.LogError("No controlled entity found for entity movement node when finished!", gameObject);
                    }

                    activeLink = null;
                }
            }
            else
            {
                // With no transition in progress, the entity is held on this node.
                myPosition = transform.position;
            }
            
            // Blends from the position captured in TakeControl toward the target. Because the
            // target can itself move along a spline, the entity eases onto the path.
            if(entityControlLerpInPerc < 1.0f)
            {
                entityControlLerpInPerc += entityControlLerpInSpeed * Time.deltaTime;
                if(entityControlLerpInPerc >= 1.0f)
                {
                    entityControlLerpInPerc = 1.0f;
                }

                myPosition = Vector3.Lerp(entityControlStartPos, myPosition, entityControlLerpInPerc);
            }

            // Checked again because the hand-off or release above can clear controlledEntity
            // during this frame.
            if(controlledEntity != null)
            {
                PlayerController player = controlledEntity as PlayerController;

                if(myPosition != controlledEntity.transform.position)
                {
                    if(controlledEntity.CameraVolumeController != null)
                    {
                        Vector3 delta = myPosition - controlledEntity.transform.position;
                        Vector2 screenDir = controlledEntity.CameraVolumeController.GetScreenMoveDir(delta);

                        // Players receive the offset through movementMod, other entities move
                        // through their CharacterController if they have one, and any other entity
                        // is placed directly.
                        if(player != null)
                        {
                            (controlledEntity as PlayerController).movementMod = delta;
                        }
                        else if(controlledEntity.CharacterController != null)
                        {
                            controlledEntity.CharacterController.Move(delta);
                        }
                        else
                        {
                            controlledEntity.transform.position = myPosition;
                        }

                        // Very small per-frame moves do not change the player's facing.
                        if(player != null && screenDir.magnitude > 0.0125f)
                        {
                            player.lastSwipeDirection = screenDir.normalized;
                            player.CalculateAngles();
                        }
                    }
                }
                else if(player != null)
                {
                    player.movementMod = Vector3.zero;
                }

                // Runs whenever a suitably equipped player is held, not only while a link is being
                // crossed.
                if(hitEnemiesDuringTransition && player != null && player.JetPackBasic != null && player.JetPackSword != null && player.jetpackVolume != null)
                {
                    if (player.jetpackVolume.HasTargets())
                    {
                        // The loop iterates over a copy of the volume's targets.
                        HashSet<StatBase> targetsIter = new HashSet<StatBase>(player.jetpackVolume.GetTargets());

                        foreach (StatBase target in targetsIter)
                        {
                            // Only characters other than the player, and each of them only once
                            // until hitTargets is cleared at the next transition start.
                            if (target is StatCharacter && target != player.Stats && !hitTargets.Contains(target))
                            {
                                hitTargets.Add(target);

                                player.JetPackSword.ForceHitTarget(target as StatCharacter, 1.0f, null, (JetPackAbility)player.JetPackBasic);
                            }
                        }
                    }
                }

                //clear controlled entity velocity so it doesnt keep moving while its under nodal control
                controlledEntity.Velocity = new Vector2(Vector3.zero.x, Vector3.zero.y);
            }
        }
    }

    /// <summary>
    /// Takes the entity from any node holding it, frees any other entity held here, fires
    /// activatorsOnControlled and starts the pull toward this node. The speed argument replaces
    /// entityControlSpeed. With snapToControl, or within 0.1 units, the entity is placed on the
    /// node at once.
    /// </summary>
    public void TakeControl(EntityController _entity, float _entityControlSpeed, bool snapToControl = false)
    {
        //if someone else has control, free them
        if(_entity.ControllingMovementNode != null)
        {
            // If the entity is already held by this node, this also clears activeLink before
            // control is taken back.
            _entity.ControllingMovementNode.ReleaseControl();
        }

        if(controlledEntity != null && controlledEntity != _entity)
        {
            ReleaseControl();
        }

        foreach(Activatable activator in activatorsOnControlled)
        {
            activator.Activate();
        }

        ControlledEntity = _entity;
        entityControlSpeed = _entityControlSpeed;

        if(controlledEntity != null)
        {
            //watch for damage events
            controlledEntity.Stats.OnCharacterDamagedByWeapon -= OnControlledEntityDamaged;
            // Removing before adding keeps a single subscription when the same entity is taken
            // again.
            controlledEntity.Stats.OnCharacterDamagedByWeapon += OnControlledEntityDamaged;

            if(controlledEntity is PlayerController)
            {
                if((controlledEntity as PlayerController).JetPackBasic != null)
                {
                    (controlledEntity as PlayerController).JetPackBasic.OnWeaponStartChargeUp -= OnControlledEntityJetpackFired;
                    (controlledEntity as PlayerController).JetPackBasic.OnWeaponStartChargeUp += OnControlledEntityJetpackFired;
                }

                if((controlledEntity as PlayerController).JetPackSuper != null)
                {
                    (controlledEntity as PlayerController).JetPackSuper.OnWeaponStartChargeUp -= OnControlledEntityJetpackFired;
                    (controlledEntity as PlayerController).JetPackSuper.OnWeaponStartChargeUp += OnControlledEntityJetpackFired;
                }
            }

            entityControlStartPos = controlledEntity.transform.position;
            float dist = Vector3.Distance(entityControlStartPos, transform.position);
            if(dist > 0.1f && !snapToControl)
            {
                entityControlLerpInPerc = 0.0f;
                // The blend lasts distance divided by speed seconds. Example: 5 units at speed 10
                // takes 0.5 s, so the blend advances by 2 per second. The speed is floored at 0.01
                // to avoid dividing by zero.
                entityControlLerpInSpeed = 1.0f / (dist / Mathf.Max(entityControlSpeed, 0.01f));
            }
            else
            {
                entityControlLerpInPerc = 1.0f;
                controlledEntity.transform.position = transform.position;
            }

            //interrupt any attacks or charges
            if(controlledEntity is NPCController)
            {
                NPCController npc = controlledEntity as NPCController;
                for(int i = 0; i < npc.weaponSlots.Length; i++)
                {
                    if(npc.weaponSlots[i] != null)
                    {
                        npc.weaponSlots[i].Interrupt(false);
                    }
                }
            }
            else if(controlledEntity is PlayerController)
            {
                PlayerController player = controlledEntity as PlayerController;

                if(player.JetPackBasic != null)
                {
                    player.JetPackBasic.Interrupt(false);
                }

                if(player.JetPackSuper != null)
                {
                    player.JetPackSuper.Interrupt(false);
                }
            }
        }
    }

    /// <summary>
    /// Event arguments are ignored; any weapon damage to the held entity releases it when
    /// releaseControlWhenHit is set.
    /// </summary>
    void OnControlledEntityDamaged(StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount)
    {
        if(releaseControlWhenHit)
        {
            ReleaseControl();
        }
    }

    /// <summary>
    /// Starting a jetpack charge-up releases the entity when releaseControlWhenDashing is set.
    /// </summary>
    void OnControlledEntityJetpackFired(WeaponBase weapon, float time)
    {
        if (releaseControlWhenDashing)
        {
            ReleaseControl();
        }
    }

    /// <summary>
    /// Unsubscribes the entity's events and clears both sides of the control link. The entity keeps
    /// its current position and velocity. activeLink is cleared even when nothing was held.
    /// </summary>
    public void ReleaseControl()
    {
        if(controlledEntity != null)
        {
            controlledEntity.Stats.OnCharacterDamagedByWeapon -= OnControlledEntityDamaged;

            if(controlledEntity is PlayerController)
            {
                if((controlledEntity as PlayerController).JetPackBasic != null)
                {
                    (controlledEntity as PlayerController).JetPackBasic.OnWeaponStartChargeUp -= OnControlledEntityJetpackFired;
                }

                if((controlledEntity as PlayerController).JetPackSuper != null)
                {
                    (controlledEntity as PlayerController).JetPackSuper.OnWeaponStartChargeUp -= OnControlledEntityJetpackFired;
                }
            }

            ControlledEntity = null;
        }
        activeLink = null;        
    }

    /// <summary>
    /// Picks the link with the smallest angle within transitionAngleThreshold, or null if none
    /// qualifies. Because of the strict comparison, ties keep the earlier link, and outgoing links
    /// win ties over incoming ones. Example: with threshold 60, an outgoing link at 40 beats an
    /// incoming link at 40, and a link at 70 is never chosen.
    /// </summary>
    public EntityMovementLink GetBestLinkInDirection(Vector2 dir)
    {
        EntityMovementLink bestLink = null;
        // Start value above the largest possible angle of 180.
        float bestAngle = 1000.0f;

        for (int i = 0; i < outgoingLinks.Count; i++)
        {            
            float angle = outgoingLinks[i].AngleToNextNode(this, controlledEntity, dir);
            if (angle <= transitionAngleThreshold)
            {
                if (angle < bestAngle)
                {
                    bestLink = outgoingLinks[i];
                    bestAngle = angle;
                }
            }
        }

        if ( canTransitionToIncomingNodes)
        {
            for (int i = 0; i < incomingLinks.Count; i++)
            {
                float angle = incomingLinks[i].AngleToNextNode(this, controlledEntity, dir);
                if (angle <= transitionAngleThreshold)
                {
                    if (angle < bestAngle)
                    {
                        bestLink = incomingLinks[i];
                        bestAngle = angle;
                    }
                }
            }
        }

        return bestLink;
    }

    /// <summary>
    /// Ignored while a move is in progress or when the link is not attached to this node. Otherwise
    /// it rebuilds the spline so node movement is taken into account, resets the shared hit set,
    /// faces the player along the first leg, and starts the move from this node's end of the link.
    /// </summary>
    protected void TransitionAlongLink(EntityMovementLink link)
    {
        if(activeLink != null)
        {
            //already transitioning, cannot transition at this time
        }
        else if(outgoingLinks.Contains(link) == false && incomingLinks.Contains(link) == false)
        {
            //no link!
        }
        else
        {
            link.UpdateSpline();

            hitTargets.Clear();

            if(controlledEntity is PlayerController)
            {
                PlayerController player = controlledEntity as PlayerController;
                player.lastSwipeDirection = (Vector3)link.DirToNextNode(this, controlledEntity);
                player.CalculateAngles();

                if(useJetpackSpeed == true)
                {
                    // Replaces the node speed with the jetpack's move velocity, which TakeControl
                    // then passes on to the arriving node.
                    entityControlSpeed = player.JetPackBasic.moveVelocity;
                }

                if(fireDashVFXOnTransition)
                {
                    BufGroupInstance[] bufGroups = player.GetComponents<BufGroupInstance>();
                    foreach(BufGroupInstance bufGroup in bufGroups)
                    {
                        if(bufGroup.Weapon == player.JetPackBasic && bufGroup.BufGroup.eventType == BufGroup.EventType.FIRING)
                        {
                            bufGroup.ActivateBufGroup(bufGroup.Weapon.GetMyBufTargets(bufGroup.BufGroup.requiredTargetType), this, true, bufGroup.Weapon.fireTime.FloatValue);
                        }
                    }
                }
            }

            activeLink = link;

            if(this == activeLink.StartNode)
            {
                transitionPerc = 0.0f;
            }
            else
            {
                transitionPerc = 1.0f;
            }

            // Spline length divided by speed gives the travel time, and this is its inverse.
            // Example: 20 units at speed 10 takes 2 s, so transitionPerc changes by 0.5 per
            // second.
            transitionSpeed = 1.0f / (activeLink.SplineDistance / Mathf.Max(entityControlSpeed, 0.01f));
        }
    }

    /// <summary>
    /// Returns true only when a qualifying link was found and no move was already running.
    /// </summary>
    public bool TransitionInDirection(Vector2 dir)
    {
        if(activeLink == null)
        {
            EntityMovementLink link = GetBestLinkInDirection(dir);
            if(link != null)
            {
                TransitionAlongLink(link);
                return true;
            }
        }
        return false;
    }

    public bool HandleSwipe(Vector3 swipeDirection)
    {
        // Swipes are refused mid-move or when nothing is held, and the caller receives false.
        if(activeLink != null || controlledEntity == null)
        {
            return false;
        }

        //we can transition in _any_ direction along outgoing or incoming links, always take swipe
        //it should almost never be the case that a node has no outgoing or incoming links
        if (TransitionInDirection((Vector2)swipeDirection.normalized))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Any entity not held by a node is taken and sent straight along the first outgoing link. An
    /// entity crossing this trigger while another node moves it is ignored, because its controlling
    /// node is still set.
    /// </summary>
    protected void OnTriggerEnter(Collider other)
    {
        EntityController entity = other.GetComponent<EntityController>();
        if(entity != null)
        {
            if(entity.ControllingMovementNode == null)
            {
                TakeControl(entity, entityControlSpeed, false);
                TransitionAlongLink(outgoingLinks[0]);
            }
        }
    }
}
