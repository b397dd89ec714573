/*
 * Moves a pooled projectile each frame, collects everything it touched into a shared hit list, and
 * turns those hits into damage, smashing, effects and an explosion before it returns to the pool.
 * Update calls the subclass's DoMovement, then CheckForCollision sweeps the travelled segment and
 * adds volume and bot-fired player-prediction hits, and ProcessHits applies them. A world hit, a
 * character hit with destroyOnHitCharacter, or the duration timeout leads to Explode, which
 * gathers radius hits, processes them and calls Despawn. Fire must run before Update, because
 * collision and hit handling read the weapon it stores. SweptSphereForWeapon (physics polling) and
 * VolumeForWeapon (triggers plus linked volumes) can serve as the projectile's collisionVolume.
 */
using System;
using System.Collections.Generic;
using UnityEngine; //need this line to use a unity script

public abstract class ProjectileBase : MonoBehaviour
{
    /// <summary>
    /// One candidate hit for the current frame; volume and player-prediction hits have no collider,
    /// so they never carry a Smashable.
    /// </summary>
    protected class ProjectileHitInfo
    {
        public Collider collider;
        public StatCharacter character;
        public Smashable smashable;
        public Vector3 position;
        public Vector3 normal;
        /// <summary>
        /// Set by ProcessHits so a later ProcessHits call, such as the one inside Explode, skips
        /// entries already applied this frame.
        /// </summary>
        public bool hitProcessed;

        public ProjectileHitInfo(Collider _collider, StatCharacter _character, Vector3 _position, Vector3 _normal)
        {
            this.collider = _collider;
            this.character = _character;
            this.smashable = (collider != null) ? collider.GetComponentInParent<Smashable>() : null;
            this.position = _position;
            this.normal = _normal;
            hitProcessed = false;
        }
    }

    protected bool initialized = false;

    protected WeaponProjectile weapon;
    /// <summary>
    /// Zeroed by Explode; CheckForCollision skips both sweeps while it is zero.
    /// </summary>
    protected float currentSpeed = 0f;
    protected float damageMod;

    public float gravityScale = 0f;

    public bool updateRotationFromVelocity = true;
    public float maxSpeed = 100000f;
    public float maxDuration = 10f;
    public float projectileSize = 0.5f;
    public bool destroyOnHitCharacter = true;
    /// <summary>
    /// Seconds before the same character can be damaged again; zero or less disables the
    /// per-character cooldown.
    /// </summary>
    public float multiHitInterval = 0.25f;

    public bool advancedPlayerCollision = true;
    public LayerMask collisionLayerMask = ~0;
    public LayerMask worldCollisionLayerMask = 0;

    /// <summary>
    /// Set to maxDuration by Fire, so a maxDuration of zero means no timed explosion.
    /// </summary>
    protected float durationTimer = 0f;     //decremented until 0 --> causing explosion.

    public Transform vfxParent;
    public VfxManager trailParticlePrefab;
    public VfxManager characterHitEffectPrefab;
    public VfxManager impactEffectPrefab;
    protected VfxManager trailParticleInstance;

    public bool breakSmashables = false;
    public float initialSweepBackupDistance = 0f;

    protected bool initialSweepBackupHandled = false;
    protected List<ProjectileHitInfo> hits = new List<ProjectileHitInfo>();
    /// <summary>
    /// Per-character cooldown in seconds; entries are never removed during flight, they only count
    /// down past zero, and Fire clears the dictionary.
    /// </summary>
    protected Dictionary<StatCharacter, float> multiHitTimerDict = new Dictionary<StatCharacter, float>();
    public VolumeForWeaponBase collisionVolume;

    public GameStateIndicator stateIndicatorPrefab;
    private GameStateIndicator stateIndicatorInstance;
    /// <summary>
    /// Created lazily on first access, attached to this object and left inactive; stays null when
    /// no prefab is assigned, which is why every caller null-checks it.
    /// </summary>
    protected GameStateIndicator StateIndicatorInstance
    {
        get
        {
            if (stateIndicatorPrefab != null && stateIndicatorInstance == null)
            {
                stateIndicatorInstance = Instantiate(stateIndicatorPrefab);
                stateIndicatorInstance.Attach(gameObject, Socket.TARGET);
                stateIndicatorInstance.gameObject.SetActive(false);
            }
            return stateIndicatorInstance;
        }
    }

    public bool IsActive { get { return gameObject.activeSelf; } }
    public float CurrentSpeed { get { return currentSpeed; } }

    #region ABSTRACT METHODS
    protected abstract void DoMovement();
    public abstract void Set3dVelocity(Vector3 newVelocity);
    public abstract Vector3 Get3dVelocity();
    #endregion

    #region LIFECYCLE MANAGEMENT
    public void Reset()
    {
        collisionLayerMask = LayerMask.NameToLayer("Everything");
    }

    protected virtual void Start()
    {
        Init();
    }

    public virtual void Init()
    {
        if (!initialized)
        {
            initialized = true;
        }
    }
    #endregion

    #region UPDATE LOOP

    protected virtual void Update()
    {
        // Keys are copied to an array first because writing through the indexer while enumerating
        // the dictionary's own Keys collection would invalidate the enumerator.
        if (multiHitInterval > 0f && multiHitTimerDict.Count > 0)
        {
            StatCharacter[] keys = new StatCharacter[multiHitTimerDict.Count];
            multiHitTimerDict.Keys.CopyTo(keys, 0);
            foreach (StatCharacter key in keys)
            {
                multiHitTimerDict[key] -= Time.deltaTime;
            }
        }

        Vector3 previousLocation = transform.position;
        DoMovement();

        // Direction is normalised in place; when the projectile did not move it stays the zero
        // vector and distance is 0.
        Vector3 direction = transform.position - previousLocation;

        float distance = direction.magnitude;
        if (distance > 0f)
        {
            direction /= distance;
        }

        //  Rotate this weapon to follow the path of the projectile.
        if (updateRotationFromVelocity && distance > 0f)
        { 
            // Guarded by distance because LookRotation of a zero vector is not a valid rotation.
            transform.rotation = Quaternion.LookRotation(direction);
        }

        // The hit list only describes this frame, so entries from the previous frame must not be
        // reapplied.
        hits.Clear();

        //  Check for collision.
        if (CheckForCollision(previousLocation, direction, distance, projectileSize))
        {
            //  Either spawn hit FX or DoWeaponHit()...
            ProcessHits(true, !destroyOnHitCharacter);
        }
        else
        {
            // The timer only counts down on frames without a hit; a frame that hits skips the
            // countdown.
            if (durationTimer > 0f)
            {
                //  Countdown explosion timer.
                durationTimer -= Time.deltaTime;
                if (durationTimer <= 0f)
                {
                    Explode(transform.position, transform.forward);
                }
            }
        }
    }
    #endregion

    #region COLLISION_RESOLUTION
    /// <summary>
    /// canMultiHit decides whether more than one character can be damaged in one call; Update
    /// passes !destroyOnHitCharacter and Explode passes true with checkForExplosion false, so
    /// Explode never calls itself.
    /// </summary>
    protected virtual void ProcessHits(bool checkForExplosion, bool canMultiHit)
    {
        bool hitCharacter = false;
        bool explode = false;
        Vector3 hitPosition = transform.position;
        Vector3 hitNormal = transform.forward;
        for (int i = 0; i < hits.Count; ++i)
        {
            // Marking before applying means a hit is consumed even if the branch below skips it,
            // for example a character still on cooldown.
            if (hits[i].hitProcessed) continue;

            hits[i].hitProcessed = true;
            if (!hitCharacter || canMultiHit)
            {
                // Smashing takes priority over damage, so a smashable that is also a character is
                // smashed but not damaged here.
                if (breakSmashables && hits[i].smashable != null)
                {
                    hits[i].smashable.Smash(weapon.GetComponentInParent<JetPackBasic>());
                }
                else 
                if (hits[i].character != null)
                {
                    // A character is hit when cooldowns are off, it was never hit, or its timer
                    // has run out; e.g. interval 0.25, hit at t=0, timer reads 0.25, so another
                    // contact at t=0.1 is ignored until the timer reaches 0 or below.
                    if (multiHitInterval <= 0f ||
                        !multiHitTimerDict.ContainsKey(hits[i].character) ||
                        multiHitTimerDict[hits[i].character] <= 0f)
                    {
                        hitCharacter = true;
                        weapon.NotifyShot();
                        weapon.DoWeaponHit(hits[i].character, damageMod, this);

                        if (characterHitEffectPrefab != null)
                        {
                            Transform fx = WeaponBase.FxPool.Spawn(characterHitEffectPrefab.transform, hits[i].position, Quaternion.LookRotation(hits[i].normal));
                            VfxManager vfx = fx.GetComponent<VfxManager>();
                            vfx.StartFx(0f, transform, WeaponBase.FxPool);
                        }

                        if (multiHitInterval > 0f)
                        {
                            multiHitTimerDict[hits[i].character] = multiHitInterval;
                        }
                    }
                }
            }
            // Any non-character hit, or any hit when characters destroy the projectile, requests
            // an explosion; the last such entry in the list supplies the explosion position and
            // normal.
            if (hits[i].character == null || destroyOnHitCharacter)
            {
                explode = true;
                hitPosition = hits[i].position;
                hitNormal = hits[i].normal;
            }
        }

        if (checkForExplosion)
        {
            //  and explode...
            if (explode)
            {
                Explode(hitPosition, hitNormal);
            }
        }
    }

    /// <summary>
    /// Checks for collisions in the weapon's effective radius.
    /// </summary>
    /// <returns>True if any hits were recorded.</returns>
    protected virtual bool CheckForExplosionCollision()
    {
        // Volume targets are added first, so a character already found by the volume is not added
        // again by the sphere overlap below.
        CheckForVolumeCollision();

        // Check for collision using the weapon's effective radius.
        List<Collider> colliders = new List<Collider>();

        // A radius of zero or less skips the overlap, leaving only volume hits.
        if (weapon.effectiveRadius.FloatValue > 0f)
        {
            Collider[] collisions = Physics.OverlapSphere(transform.position, weapon.effectiveRadius.FloatValue, collisionLayerMask | worldCollisionLayerMask);
            colliders.AddRange(collisions);
        }

        if (colliders.Count > 0)
        {
            // Called once whenever the overlap found any collider, before the filters below drop
            // inactive or already-listed ones.
            weapon.NotifyShot();
            foreach (Collider collider in colliders)
            {
                StatCharacter character = collider.GetComponentInParent<StatCharacter>();

                if (!collider.gameObject.activeInHierarchy)
                    continue;

                if (character != null && !character.gameObject.activeInHierarchy)
                    continue;

                // Hits from the frame's direct collision are still in the list, so a target struck
                // directly is not damaged a second time by the blast.
                if (IsTargetInHitList(collider, character))
                    continue;

                if (character != null)
                {
                    //  Get center of character.
                    EntityControllerBase entity = character.GetComponent<EntityControllerBase>();
                    Vector3 position = (entity != null) ? entity.Center : collider.transform.position;

                    // The normal points from the blast centre toward the target.
                    Vector3 direction = (position - transform.position);
                    Vector3 normal = direction.normalized;
                    hits.Add(new ProjectileHitInfo(collider, character, position, normal));
                }
                else
                {
                    Vector3 position = collider.bounds.center;
                    Vector3 normal = (position - transform.position).normalized;
                    hits.Add(new ProjectileHitInfo(collider, null, position, normal));
                }
            }
        }

        // Counts every entry in the list, including ones that were there before this call.
        return hits.Count > 0;
    }

    public void Explode()
    {
        Explode(transform.position, transform.forward);
    }

    public virtual void Explode(Vector3 position, Vector3 normal)
    {
        // Zeroing speed stops further sweeps; the object is then moved to the explosion point so
        // the radius check is centred on the impact.
        currentSpeed = 0f; //Don't move after exploding
        transform.position = position;
        CheckForExplosionCollision();
        // Both arguments true/false: every new radius hit may damage, and no further explosion is
        // triggered from here.
        ProcessHits(false, true);
        if (impactEffectPrefab != null)
        {
            Transform impact = WeaponBase.FxPool.Spawn(impactEffectPrefab.transform, position, Quaternion.LookRotation(normal));
            VfxManager vfx = impact.GetComponent<VfxManager>();
            vfx.StartFx(0f, transform, WeaponBase.FxPool);
        }
        Despawn();
    }

    /// <summary>
    /// Resets timer, volume and trail so a pooled instance carries no state into its next Fire.
    /// </summary>
    protected virtual void Despawn()
    {
        if (StateIndicatorInstance != null)
        {
            StateIndicatorInstance.ApplyDefaultState();
            StateIndicatorInstance.gameObject.SetActive(false);
        }
        durationTimer = 0f;
        if (collisionVolume != null)
        {
            collisionVolume.SetVolumeActive(false);
        }
        if (trailParticleInstance != null)
        {
            trailParticleInstance.EndFx();
            trailParticleInstance = null;
        }
        // Returns the transform to the shared projectile pool instead of destroying it.
        PrefabSpawnPool.DespawnFromPool(WeaponProjectile.ProjectilePoolName, transform);
    }
    #endregion

    #region WEAPON MGMT
    public virtual void Fire(WeaponProjectile _weapon, float _damageMod)
    {
        // Pooled projectiles are reused, so hit and cooldown state from the previous flight must
        // be cleared first.
        hits.Clear();
        multiHitTimerDict.Clear();

        weapon = _weapon;
        if (collisionVolume != null)
        {
            collisionVolume.SetVolumeActive(true);
        }
        damageMod = _damageMod;

        transform.position = weapon.FireStartLoc;
        currentSpeed = weapon.ProjectileSpeed;
        gameObject.SetActive(true);

        // Restarting the timer and the backup flag makes the first sweep of this flight back up
        // again.
        durationTimer = maxDuration;
        initialSweepBackupHandled = false;

        if (collisionVolume != null)
        {
            collisionVolume.InitTargetList(weapon != null ? weapon.Owner : null);
        }

        if (trailParticlePrefab != null)
        {
            // An older trail left from a previous flight is ended before a new one is spawned.
            if (trailParticleInstance != null)
            {
                trailParticleInstance.EndFx();
                trailParticleInstance = null;
            }

            Transform trailFx = WeaponBase.FxPool.SpawnWithParent(trailParticlePrefab.transform, transform);
            trailParticleInstance = trailFx.GetComponent<VfxManager>();
            trailParticleInstance.StartFx(0f, (vfxParent != null) ? vfxParent : transform, WeaponBase.FxPool);
        }

        if (StateIndicatorInstance != null)
        {
            StateIndicatorInstance.gameObject.SetActive(true);
            StateIndicatorInstance.ApplyDefaultState();
        }
    }
    #endregion

    #region COLLISION METHODS
    /// <summary>
    /// Matches on either the collider or the character, so two colliders of one character count as
    /// the same target; null arguments are ignored in the comparison.
    /// </summary>
    protected bool IsTargetInHitList(Collider collider, StatCharacter character)
    {
        for (int i = 0; i < hits.Count; ++i)
        {
            if ((collider != null && hits[i].collider == collider) ||
                (character != null && hits[i].character == character))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns whether it added anything, by comparing the list size before and after.
    /// </summary>
    protected virtual bool CheckForVolumeCollision()
    {
        int hitCount = hits.Count;
        if (collisionVolume != null && collisionVolume.HasTargets())
        {
            HashSet<StatBase> targets = collisionVolume.GetTargets();
            foreach (StatBase target in targets)
            {
                // The weapon's owner is never added as a target of its own projectile.
                if (target is StatCharacter && target != weapon.Owner)
                {
                    StatCharacter character = target as StatCharacter;
                    // The hit point is the midpoint between character and projectile and the
                    // normal points toward the projectile; e.g. character at (0,0,0), projectile
                    // at (0,0,4) gives position (0,0,2) and normal (0,0,1).
                    Vector3 pos = (character.transform.position + transform.position) * 0.5f;
                    Vector3 normal = (transform.position - pos).normalized;
                    if (!IsTargetInHitList(null, character))
                    {
                        hits.Add(new ProjectileHitInfo(null, character, pos, normal));
                    }
                }
            }
        }
        return (hitCount != hits.Count);
    }

    public virtual bool CheckForCollision(Vector3 origin, Vector3 direction, float distance, float radius)
    {
        if (currentSpeed != 0f)
        {
            Vector3 realOrigin = origin;
            float realDist = distance;

            Debug.DrawLine(realOrigin, realOrigin + (direction * realDist), Color.red, 10f);

            // The local array shadows the hits field; this.hits below is the per-frame list.
            RaycastHit[] hits = Physics.SphereCastAll(realOrigin, radius, direction, realDist, collisionLayerMask);
            if (hits.Length > 0)
            {
                for (int i = 0; i < hits.Length; ++i)
                {
                    StatCharacter character = hits[i].collider.GetComponentInParent<StatCharacter>();
                    if (IsTargetInHitList(hits[i].collider, character))
                    {
                        continue;
                    }
                    if (character != null)
                    {
                        //  Get center of character.
                        EntityControllerBase entity = character.GetComponent<EntityControllerBase>();
                        Vector3 position = ((entity != null) ? entity.Center : character.transform.position) - origin;

                        Vector3 normal = position.normalized;

                        // Half a unit is used unless the collider is a SphereCollider, whose local
                        // radius then offsets the hit point back toward the origin.
                        float extentRadius = 0.5f;
                        if (hits[i].collider is SphereCollider)
                        {
                            extentRadius = ((SphereCollider)hits[i].collider).radius;
                        }
                        // E.g. a character collider at (0,0,10) swept from the origin with radius
                        // 0.5 gives normal (0,0,1) and hit position (0,0,9.5).
                        Vector3 hitPosition = hits[i].collider.transform.position - (normal * extentRadius);

                        this.hits.Add(new ProjectileHitInfo(hits[i].collider, character, hitPosition, normal));
                    }
                    else
                    {
                        Vector3 position = hits[i].collider.bounds.center;

                        Vector3 normal = (position - origin).normalized;

                        // Half the bounds diagonal; bounds of size (2,2,1) give a magnitude of 3
                        // and an offset of 1.5 from the centre.
                        float extentRadius = hits[i].collider.bounds.size.magnitude * 0.5f;
                        Vector3 hitPosition = position - (normal * extentRadius);

                        this.hits.Add(new ProjectileHitInfo(hits[i].collider, character, hitPosition, normal));
                    }
                }
            }

            Vector3 secondRayOrigin = realOrigin;
            float secondRayDistance = realDist;
            //  If we just started this raycast, back up a little in order to ensure that it has enough distance to make a successful ray.
            if (!initialSweepBackupHandled)
            {
                initialSweepBackupHandled = true;
                if (initialSweepBackupDistance > 0f)
                {
                    secondRayOrigin -= (direction * initialSweepBackupDistance);
                    secondRayDistance += initialSweepBackupDistance;
                }
            }

            //  Handle a case where the raycast has fired the projectile (again) inside of a smashable.
            RaycastHit worldColliderRaycast;
            // A single thin ray against world layers only, extended by the radius to cover the
            // sphere's leading edge; it records just the first hit.
            if (Physics.Raycast(secondRayOrigin, direction, out worldColliderRaycast, secondRayDistance + radius, worldCollisionLayerMask))
            {
                StatCharacter character = worldColliderRaycast.collider.GetComponentInParent<StatCharacter>();
                if (!IsTargetInHitList(worldColliderRaycast.collider, character))
                {
                    this.hits.Add(new ProjectileHitInfo(worldColliderRaycast.collider, character, worldColliderRaycast.point, worldColliderRaycast.normal));
                }
            }
        }

        // Runs even when speed is zero, so a stopped projectile can still hit through its volume.
        CheckForVolumeCollision();

        // The player prediction runs only when nothing else was hit this frame and the shooter's
        // entity is on the BOT team.
        if (currentSpeed != 0f && hits.Count == 0 && advancedPlayerCollision && weapon != null && weapon.EntityOwner != null && weapon.EntityOwner.team == Team.BOT)
        {
            if (AdvancedPlayerCollisionCheck(origin, direction, distance, radius))
            {
                return true;
            }
        }

        return hits.Count > 0;
    }

    /// <summary>
    /// Tests the player's motion this frame against the projectile's segment so a fast player
    /// cannot pass between two frames' sweeps unhit.
    /// </summary>
    public virtual bool AdvancedPlayerCollisionCheck(Vector3 origin, Vector3 direction, float distance, float radius)
    {
        if (GameManager.Instance == null)
        {
            return false;
        }

        PlayerController player = GameManager.Instance.Player;

        Vector3 playerVelocity = player.Velocity3D;
        // Skipped unless the player's speed per second exceeds the controller radius; with radius
        // 0.5, a speed of 0.4 is not tested.
        if (playerVelocity.sqrMagnitude > player.CharacterController.radius * player.CharacterController.radius)
        {
            Vector3 a = player.Center;
            Vector3 b = a + playerVelocity * Time.deltaTime;
            // The player is treated as an ellipsoid of controller radius horizontally and at least
            // half its height vertically; the projectile uses the sphere radius on every axis.
            Vector3 aRadii = new Vector3(player.CharacterController.radius, Mathf.Max(player.CharacterController.radius, player.CharacterController.height * 0.5f), player.CharacterController.radius);
            Vector3 bRadii = new Vector3(radius, radius, radius);
            Vector3 point, surfaceNormal, otherPoint, contactPoint;

            Vector3 c = origin;
            Vector3 d = origin + (direction * distance);

            if (MathUtils.CheckOverlapsForMovingBounds(aRadii, a, b, bRadii, c, d, out point, out surfaceNormal, out otherPoint, out contactPoint))
            {
                StatCharacter character = player.Stats;
                Vector3 position = contactPoint;
                // The normal faces back along the projectile's travel.
                Vector3 normal = -direction;
                if (!IsTargetInHitList(null, character))
                {
                    this.hits.Add(new ProjectileHitInfo(null, character, position, normal));
                }
                // Returns true on an overlap even when the player was already in the list and
                // nothing new was added.
                return true;
            }
        }
        return false;
    }
    #endregion

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, projectileSize);
    }
}

/// <summary>
/// USES PHYSICS TO SEARCH FOR COLLIDERS.
/// </summary>
public class SweptSphereForWeapon : VolumeForWeaponBase
{
    /// <summary>
    /// Radius used both for the overlap spheres and for the sweep between positions.
    /// </summary>
    [Range(0.01f, 5f)]
    public float radius = 0.25f;

    protected List<Collider> overlappingColliders = new List<Collider>();
    protected List<StatBase> overlappingStats = new List<StatBase>();
    protected List<StatBase> statsToRemove = new List<StatBase>();

    public override void SetVolumeActive(bool _active)
    {
        base.SetVolumeActive(_active);
        if (isVolumeActive)
        {
            StartCoroutine("ProcessSweptSphere");
        }
        else
        { 
            // The coroutine was started by name, so it must be stopped by the same name.
            StopCoroutine("ProcessSweptSphere");
            // Every tracked entity is copied out before removal, so the removal loop does not
            // enumerate the set it changes.
            statsToRemove.Clear();
            foreach (StatBase stats in collidingEntities)
            {
                statsToRemove.Add(stats);
            }
            for (int i = 0; i < statsToRemove.Count; ++i)
            {
                RemoveEntity(statsToRemove[i]);
            }
        }
    }

    /// <summary>
    /// Gathers overlaps once immediately, then after each frame's next fixed update, and hands the
    /// union to ProcessOverlappingColliders to add and remove entities.
    /// </summary>
    protected System.Collections.IEnumerator ProcessSweptSphere()
    {
        overlappingColliders.Clear();
        AddOverlappingColliders(Physics.OverlapSphere(transform.position, radius, layerMask));
        ProcessOverlappingColliders();
        Vector3 lastPos = transform.position;

        while (true)
        {
            yield return null;
            yield return new WaitForFixedUpdate();

            overlappingColliders.Clear();
            AddOverlappingColliders(Physics.OverlapSphere(transform.position, radius, layerMask));

            // Overlapping at the previous position too keeps short moves covered without a sweep.
            if (lastPos != transform.position)
            {
                AddOverlappingColliders(Physics.OverlapSphere(lastPos, radius, layerMask));
            }

            Vector3 direction = transform.position - lastPos;
            float distance = direction.magnitude;
            // The sweep only runs for moves longer than three quarters of the radius; with radius
            // 0.25 the threshold is 0.1875, and a 0.15 move is covered by the two overlapping
            // spheres alone.
            if (distance > (radius * 0.75f))
            {
                direction /= distance;

                RaycastHit[] hits = Physics.SphereCastAll(lastPos, radius, direction, distance, layerMask);

                if (hits.Length > 0)
                {
                    List<Collider> colliders = new List<Collider>();
                    foreach (RaycastHit hit in hits)
                    {
                        colliders.Add(hit.collider);
                    }
                    AddOverlappingColliders(colliders.ToArray());
                }
            }

            ProcessOverlappingColliders();

            lastPos = transform.position;
        }
    }

    /// <summary>
    /// Skips duplicates and colliders whose TriggerState exists but is disabled.
    /// </summary>
    protected void AddOverlappingColliders(params Collider[] colliders)
    {
        for (int i = 0; i < colliders.Length; ++i)
        {
            if (!overlappingColliders.Contains(colliders[i]))
            {
                TriggerState ts = colliders[i].GetComponent<TriggerState>();
                if (ts == null || ts.triggerEnabled)
                { 
                    overlappingColliders.Add(colliders[i]);
                }
            }
        }
    }

    protected void ProcessOverlappingColliders()
    {
        overlappingStats.Clear();
        for (int i = 0; i < overlappingColliders.Count; ++i)
        {
            // Index i here matches index i in overlappingColliders, and the entry is null for
            // colliders without a StatCharacter parent.
            overlappingStats.Add(overlappingColliders[i].GetComponentInParent<StatCharacter>());
        }

        statsToRemove.Clear();
        foreach (StatBase stats in collidingEntities)
        {
            // The volume's owner is never removed here.
            if (!overlappingStats.Contains(stats) && stats != statOwner)
            {
                statsToRemove.Add(stats);
            }
        }

        for (int i = 0; i < overlappingStats.Count; ++i)
        {
            if (!collidingEntities.Contains(overlappingStats[i]))
            {
                // New entities are added with the collider at the same index; removals are done
                // after all additions.
                AddEntity(overlappingStats[i], overlappingColliders[i]);
            }
        }

        for (int i = 0; i < statsToRemove.Count; ++i)
        {
            RemoveEntity(statsToRemove[i]);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}

/// <summary>
/// USES TRIGGERS TO SEARCH FOR COLLIDERS.
/// </summary>
public class VolumeForWeapon : VolumeForWeaponBase
{
    public VolumeForWeapon[] linkedVolumes;

    protected HashSet<StatBase> mergedCollidingEntities = new HashSet<StatBase>();

    /// <summary>
    /// A zero mask is forced to every layer with a warning, and this volume subscribes to its
    /// linked volumes' enter and exit events.
    /// </summary>
    public override void Start()
    {
        base.Start();

        if (layerMask == 0)
        {
            layerMask = ~0;
            Debug.LogWarning("Encountered Volume for Weapon \"" + name + "\" with no layer mask set, forcing it to Everything.", gameObject);
        }

        for (int i = 0; i < linkedVolumes.Length; ++i)
        {
            if (linkedVolumes[i] != null)
            {
                linkedVolumes[i].onTargetEnter += LinkedVolume_OnTargetEnter;
                linkedVolumes[i].onTargetExit += LinkedVolume_OnTargetExit;
            }
        }
    }

    public override void InitTargetList(StatBase _owner)
    {
        base.InitTargetList(_owner);
        for (int i = 0; i < linkedVolumes.Length; ++i)
        {
            if (linkedVolumes[i] != null)
            {
                // Linked volumes receive the same owner that the base call stored in statOwner.
                linkedVolumes[i].InitTargetList(statOwner);
            }
        }
    }

    public override bool HasTargets()
    {
        bool result = base.HasTargets();
        if (result)
        {
            return result;
        }

        for (int i = 0; i < linkedVolumes.Length; ++i)
        {
            if (linkedVolumes[i] != null && linkedVolumes[i].HasTargets())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// With linked volumes, returns a reused set holding the union of own and linked targets,
    /// rebuilt on every call; otherwise returns its own set directly.
    /// </summary>
    public override HashSet<StatBase> GetTargets()
    {
        ValidateTargets();
        if (linkedVolumes.Length > 0)
        {
            mergedCollidingEntities.Clear();
            mergedCollidingEntities.UnionWith(collidingEntities);
            for (int i = 0; i < linkedVolumes.Length; ++i)
            {
                if (linkedVolumes[i] != null)
                {
                    mergedCollidingEntities.UnionWith(linkedVolumes[i].GetTargets());
                }
            }
            return mergedCollidingEntities;
        }
        else
        {
            return collidingEntities;
        }
    }

    /// <summary>
    /// Validation cascades into every non-null linked volume.
    /// </summary>
    protected override void ValidateTargets()
    {
        base.ValidateTargets();
        for (int i = 0; i < linkedVolumes.Length; ++i)
        {
            if (linkedVolumes[i] != null)
            {
                linkedVolumes[i].ValidateTargets();
            }
        }
    }

    public override void ForceUpdateTargets()
    {
        Collider collider = GetComponent<Collider>();

        if (collider != null)
        {
            // Uses the SphereCollider's local radius, or else the smallest bounds extent; extents
            // (1, 0.5, 2) give 0.5.
            float radius = 1f;
            if (collider is SphereCollider)
            {
                radius = ((SphereCollider)collider).radius;
            }
            else
            {
                radius = Mathf.Min(collider.bounds.extents.x, collider.bounds.extents.y, collider.bounds.extents.z);
            }

            Collider[] cs = Physics.OverlapSphere(collider.bounds.center, radius, layerMask);
            if (cs != null)
            {
                for (int i = 0; i < cs.Length; ++i)
                {
                    AddEntity(cs[i].GetComponentInParent<StatCharacter>(), cs[i]);
                }
            }
        }

        for (int i = 0; i < linkedVolumes.Length; ++i)
        {
            if (linkedVolumes[i] != null)
            {
                linkedVolumes[i].ForceUpdateTargets();
            }
        }
        // Validation runs once after this volume and every linked volume have added what the
        // overlaps found.
        ValidateTargets();
    }

    private void OnTriggerEnter(Collider other)
    {
        AddEntity(other.GetComponentInParent<StatCharacter>(), other);
    }

    private void OnTriggerExit(Collider other)
    {
        RemoveEntity(other.GetComponentInParent<StatCharacter>());
    }

    /// <summary>
    /// Forwards a linked volume's enter only when the target is new to the whole group, so
    /// listeners see one enter per target across this volume and its links.
    /// </summary>
    private void LinkedVolume_OnTargetEnter(StatBase stats, Collider collider, VolumeForWeaponBase volume)
    {
        bool shouldNotify = true;
        if (collidingEntities.Contains(stats))
        {
            shouldNotify = false;
        }
        if (shouldNotify)
        {
            for (int i = 0; i < linkedVolumes.Length; ++i)
            {
                // The volume that raised the event is excluded, since it already holds the target.
                if (linkedVolumes[i] != null && linkedVolumes[i] != volume && linkedVolumes[i].GetTargets().Contains(stats))
                {
                    shouldNotify = false;
                    break;
                }
            }
        }
        if (shouldNotify)
        {
            NotifyTargetEnter(stats, collider);
        }
    }

    /// <summary>
    /// Forwards an exit only when neither this volume nor any other linked volume still holds the
    /// target.
    /// </summary>
    private void LinkedVolume_OnTargetExit(StatBase stats, Collider collider, VolumeForWeaponBase volume)
    {
        bool shouldNotify = true;
        if (collidingEntities.Contains(stats))
        {
            shouldNotify = false;
        }
        if (shouldNotify)
        {
            for (int i = 0; i < linkedVolumes.Length; ++i)
            {
                if (linkedVolumes[i] != null && linkedVolumes[i] != volume && linkedVolumes[i].GetTargets().Contains(stats))
                {
                    shouldNotify = false;
                    break;
                }
            }
        }
        if (shouldNotify)
        {
            NotifyTargetExit(stats, collider);
        }
    }
}
