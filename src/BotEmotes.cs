/*
 * Drives a set of animated emote quads that float over an NPC in the HUD, showing one emote at a
 * time chosen from the NPC's weapon states, posture and combat target. Each BotEmoteConfig owns
 * one Animator quad and runs its own show, idle and hide cycle, and all of them are ticked from
 * BotEmotes.Update. BotEmotes picks the emote in UpdateEmote, swaps configs through SetEmote, and
 * follows the NPC's socket on screen in LateUpdate, hiding everything while it is off screen.
 * Attach must run before emotes appear. Detach hides the active emote and calls DelayedDestroy
 * once every quad is inactive or after one second, whichever comes first.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// One emote's quad and its animation cycle: Show plays showAnim, Update plays idleAnim once the
/// current state has played through, and after the timer runs out or an explicit Hide it plays
/// hideAnim and then Disable deactivates the quad.
/// </summary>
[System.Serializable]
public class BotEmoteConfig
{
    public Animator emoteQuad;
    [HideInInspector]
    public bool isActive = false;
    [HideInInspector]
    public bool isHiding = false;

    public string showAnim = "BotEmoteShow";
    public string idleAnim = "BotEmoteIdle";
    public string hideAnim = "BotEmoteHide";

    /// <summary>
    /// Seconds the emote stays shown before Update hides it on its own, because the timer is
    /// reduced by Time.deltaTime; at the default 1000 an emote lasts about 16.7 minutes unless it
    /// is replaced.
    /// </summary>
    public float maxDisplayedTime = 1000f;
    protected float displayTimer = 0f;

    /// <summary>
    /// Reads the quad's real activation in the hierarchy, which can differ from the isActive field,
    /// for example when a parent object is inactive.
    /// </summary>
    public bool IsActive { get { return emoteQuad.gameObject.activeInHierarchy; } }
    public void Show ()
    {
        isHiding = false;
        isActive = true;
        emoteQuad.gameObject.SetActive(true);
        emoteQuad.Play(string.Empty);
        emoteQuad.Play(showAnim);
        emoteQuad.transform.localPosition = new Vector3(0f, 0f, 50f);
        // The auto-hide countdown restarts on every Show, including a repeated Show of the same
        // config.
        displayTimer = maxDisplayedTime;
    }
    public void Hide ()
    {
        isHiding = true;
        emoteQuad.Play(string.Empty);
        emoteQuad.Play(hideAnim);
        emoteQuad.transform.localPosition = new Vector3(0f, 0f, -50f);
        displayTimer = 0f;
    }
    public void Update ()
    {
        if (isActive)
        {
            // Counts down only while shown and not already hiding; when it reaches zero the quad
            // starts its hide animation.
            if (displayTimer > 0f && isHiding == false)
            {
                displayTimer -= Time.deltaTime;
                if (displayTimer <= 0f)
                {
                    Hide();
                }
            }
            // Are we done?
            if (emoteQuad.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                // Once the current state on layer 0 has played through (normalizedTime of 1 or
                // more), a finished hide deactivates the quad; otherwise the idle state is played.
                if (isHiding == true)
                {
                    Disable();
                }
                else
                {
                    emoteQuad.Play(idleAnim);
                }
            }
        }
    }
    /// <summary>
    /// Turns the emote off at once with no hide animation; Attach uses it to reset every quad, and
    /// Update uses it when a hide finishes.
    /// </summary>
    public void Disable ()
    {
        displayTimer = 0f;
        isHiding = false;
        isActive = false;
        emoteQuad.gameObject.SetActive(false);
    }
}
/// <summary>
/// The six configs are looked up by BotEmoteType through GetEmoteConfig and must all be assigned,
/// since Update and Attach call them without null checks.
/// </summary>
public class BotEmotes : Spawnable
{
    public BotEmoteConfig aggroConfig;
    public BotEmoteConfig warmupConfig;
    public BotEmoteConfig firingVulnerableConfig;
    public BotEmoteConfig firingDangerConfig;
    public BotEmoteConfig fireCompleteConfig;
    public BotEmoteConfig stunnedConfig;

    protected NPCController npc;
    protected Transform socket;
    protected float worldOffset = 0f;
    protected Vector3 lastWorldPos = Vector3.zero;

    protected bool isVisible = false;
    protected bool isDetaching = false;
    protected BotEmoteType activeEmote = BotEmoteType.None;
    /// <summary>
    /// Previous-evaluation values that UpdateEmote uses to detect a newly acquired combat target
    /// and the first evaluation after firing stops.
    /// </summary>
    protected bool hadCombatTarget = false;
    protected bool wasFiringWeapon = false;

    /// <summary>
    /// Replacing an emote hides the old config with its animation and shows the new one; passing
    /// the current emote does nothing, so calling this every frame does not restart animations.
    /// </summary>
    public void SetEmote (BotEmoteType emote)
    {
        if (emote == activeEmote)
        {
            return;
        }
        if (activeEmote != BotEmoteType.None)
        {
            BotEmoteConfig rbConfig = GetEmoteConfig(activeEmote);
            rbConfig.Hide();
            activeEmote = BotEmoteType.None;
        }
        activeEmote = emote;
        if (activeEmote != BotEmoteType.None)
        {
            BotEmoteConfig rbConfig = GetEmoteConfig(activeEmote);
            rbConfig.Show();
        }
    }

    /// <summary>
    /// Returns null for None and for any type not listed.
    /// </summary>
    protected BotEmoteConfig GetEmoteConfig (BotEmoteType emote)
    {
        switch (emote)
        {
            case BotEmoteType.Aggro:
                return aggroConfig;
            case BotEmoteType.Warmup:
                return warmupConfig;
            case BotEmoteType.FireComplete:
                return fireCompleteConfig;
            case BotEmoteType.FiringVulnerable:
                return firingVulnerableConfig;
            case BotEmoteType.FiringDanger:
                return firingDangerConfig;
            case BotEmoteType.Stunned:
                return stunnedConfig;
        }
        return null;
    }

    protected void Update ()
    {
        // Every config is ticked, not only the active one, so a replaced emote can finish its hide
        // animation and disable itself.
        GetEmoteConfig(BotEmoteType.Aggro).Update();
        GetEmoteConfig(BotEmoteType.Warmup).Update();
        GetEmoteConfig(BotEmoteType.FireComplete).Update();
        GetEmoteConfig(BotEmoteType.FiringVulnerable).Update();
        GetEmoteConfig(BotEmoteType.FiringDanger).Update();
        GetEmoteConfig(BotEmoteType.Stunned).Update();

        // While detaching, emote selection stops and the component waits for every quad to go
        // inactive; StopAllCoroutines cancels the pending ForceDespawn so DelayedDestroy is not
        // called a second time.
        if (isDetaching == true)
        {
            if (GetEmoteConfig(BotEmoteType.Aggro).IsActive == false &&
                GetEmoteConfig(BotEmoteType.Warmup).IsActive == false &&
                GetEmoteConfig(BotEmoteType.FireComplete).IsActive == false &&
                GetEmoteConfig(BotEmoteType.FiringVulnerable).IsActive == false &&
                GetEmoteConfig(BotEmoteType.FiringDanger).IsActive == false &&
                GetEmoteConfig(BotEmoteType.Stunned).IsActive == false)
            {
                isDetaching = false;
                StopAllCoroutines();
                DelayedDestroy();
            }
        }
        else
        {
            UpdateEmote();
        }
    }

    /// <summary>
    /// Timeout for Detach: calls DelayedDestroy after one second even if a hide animation has not
    /// finished.
    /// </summary>
    protected IEnumerator ForceDespawn () 
    {
        yield return new WaitForSeconds(1f);
        DelayedDestroy();
        isDetaching = false;
    }

    /// <summary>
    /// Chooses by priority: a danger-flagged weapon firing, then stunned posture, then any other
    /// weapon firing, then charging, then the evaluation after firing ended or any weapon exiting
    /// fire, then a newly acquired target, else none. Null weapon slots and those marked
    /// ignoreForBotEmotes are skipped.
    /// </summary>
    protected void UpdateEmote ()
    {
        // Returning early also leaves hadCombatTarget and wasFiringWeapon unchanged.
        if (isVisible == false || npc == null || npc.Health <= 0)
        {
            SetEmote(BotEmoteType.None);
            return;
        }

        bool aWeaponIsCharging = false;
        bool anyDangerWeaponAreFiring = false;
        bool anyWeaponIsFiring = false;
        int numWeaponsExitingFire = 0;
        int numWeaponsCooldown = 0;
        int numTrackedWeapons = 0;

        for (int i = 0; i < npc.weaponSlots.Length; ++i)
        {
            if (npc.weaponSlots[i] != null && npc.weaponSlots[i].ignoreForBotEmotes == false)
            {
                numTrackedWeapons += 1;
                aWeaponIsCharging = aWeaponIsCharging || npc.weaponSlots[i].CurrentState == WeaponBase.WeaponState.CHARGE_UP;
                numWeaponsExitingFire += npc.weaponSlots[i].CurrentState == WeaponBase.WeaponState.EXITING_FIRE ? 1 : 0;
                numWeaponsCooldown += npc.weaponSlots[i].CurrentState == WeaponBase.WeaponState.COOLDOWN ? 1 : 0;

                // A firing weapon counts toward the danger emote or the vulnerable one depending
                // on its showDangerBotEmoteWhileFiring flag.
                if(npc.weaponSlots[i].showDangerBotEmoteWhileFiring == true)
                    anyDangerWeaponAreFiring = anyDangerWeaponAreFiring || npc.weaponSlots[i].CurrentState == WeaponBase.WeaponState.FIRING;
                else
                    anyWeaponIsFiring = anyWeaponIsFiring || npc.weaponSlots[i].CurrentState == WeaponBase.WeaponState.FIRING;
            }
        }

        if (anyDangerWeaponAreFiring)
        {
            SetEmote(BotEmoteType.FiringDanger);
        }
        else if(npc.Posture == CharacterPosture.STUNNED)
        {
            SetEmote(BotEmoteType.Stunned);
        }
        else if(anyWeaponIsFiring)
        {
            SetEmote(BotEmoteType.FiringVulnerable);
        }
        else
        {
            if(aWeaponIsCharging)
            {
                SetEmote(BotEmoteType.Warmup);
            }
            else if(wasFiringWeapon && !anyDangerWeaponAreFiring && !anyWeaponIsFiring)
            {
                SetEmote(BotEmoteType.FireComplete);
            }
            else if (numWeaponsExitingFire > 0)
            {
                SetEmote(BotEmoteType.FireComplete);
            }
            else if (!hadCombatTarget && npc.CombatTarget != null)
            {
                SetEmote(BotEmoteType.Aggro);
            }
            else
            {
                SetEmote(BotEmoteType.None);
            }
        }

        hadCombatTarget = npc.CombatTarget != null;
        wasFiringWeapon = anyDangerWeaponAreFiring | anyWeaponIsFiring;
    }

    protected void LateUpdate ()
    {
        UpdateHUDPosition();
    }

    /// <summary>
    /// Places the emote root at the HUD position of the socket raised by worldOffset on y, and
    /// calls Show or Hide only when the on-screen state changes.
    /// </summary>
    protected void UpdateHUDPosition ()
    {
        // Without a main camera or HUD instance the emote counts as off screen and is hidden.
        bool isOnScreen = false;
        if (Camera.main != null && HUD.Instance != null)
        {
            // When the NPC is gone or dead the last position is reused, so a hiding emote stays
            // where the bot was.
            Vector3 usedWorldPos = lastWorldPos;
            if (npc != null && npc.Health > 0)
            {
                usedWorldPos = socket.position;
                usedWorldPos.y += worldOffset;
            }
            lastWorldPos = usedWorldPos;

            int screen = 0;
            Vector2 hudPos = HUD.WorldToHudPosition(usedWorldPos, out screen);
            // A screen value of 0 from WorldToHudPosition is treated as on screen.
            isOnScreen = screen == 0;
            (transform as RectTransform).anchoredPosition = hudPos;
        }

        if (isOnScreen == false && isVisible == true)
        {
            Hide();
        }
        else if (isOnScreen == true && isVisible == false)
        {
            Show();
        }
    }

    /// <summary>
    /// A null NPC detaches instead. Otherwise every quad is disabled without animation and
    /// coroutines are stopped, which cancels any ForceDespawn left from an earlier Detach.
    /// </summary>
    public virtual void Attach (NPCController _npc, Socket _socket, float _worldOffset)
    {
        if (_npc == null)
        {
            Detach();
            return;
        }
        npc = _npc;
        worldOffset = _worldOffset;

        SetEmote(BotEmoteType.None);
        (GetEmoteConfig(BotEmoteType.Aggro)).Disable();
        (GetEmoteConfig(BotEmoteType.Warmup)).Disable();
        (GetEmoteConfig(BotEmoteType.FireComplete)).Disable();
        (GetEmoteConfig(BotEmoteType.FiringVulnerable)).Disable();
        (GetEmoteConfig(BotEmoteType.FiringDanger)).Disable();
        (GetEmoteConfig(BotEmoteType.Stunned)).Disable();
        isDetaching = false;
        StopAllCoroutines();
        hadCombatTarget = false;
        wasFiringWeapon = false;

        // Position
        transform.localPosition = new Vector3(0f, 0f, 0f);
        transform.localScale = Vector3.one;
        socket = SceneUtils.GetSocket(npc.transform, _socket);
        if (socket == null)
            socket = SceneUtils.GetSocket(npc.transform, Socket.CENTER);	// Try the center socket if we didn't find it.
        // With neither socket found, the NPC root is used so UpdateHUDPosition always has a
        // transform to follow.
        if (socket == null)
        {
            socket = npc.transform;
        }
        // As first sibling, Unity UI draws this emote before, and so beneath, its siblings.
        transform.SetAsFirstSibling();
        // Show marks it visible; the UpdateHUDPosition call after it hides it again if the socket
        // is off screen.
        Show();

        UpdateHUDPosition();
    }

    /// <summary>
    /// Clearing npc makes UpdateEmote pick None, so Hide starts the active emote's hide animation;
    /// Update then waits for the quads, with ForceDespawn as the timeout.
    /// </summary>
    public virtual void Detach ()
    {
        npc = null;
        isDetaching = true;
        Hide();
        StopAllCoroutines();
        StartCoroutine(ForceDespawn());
    }

    public void Show ()
    {
        isVisible = true;
        UpdateEmote();
    }
    public void Hide ()
    {
        isVisible = false;
        UpdateEmote();
    }
}
