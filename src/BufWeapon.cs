/*
 * A buf that owns a weapon. SetOwner resolves the owning StatCharacter, can spawn the weapon
 * prefab under it, registers the copy in the entity's dynamic weapon slots and can attach it to a
 * socket. Apply fires the weapon, either aiming its projectiles at the state's character or firing
 * plainly, and Remove stops it. OnDestroy unregisters and destroys a spawned copy. ToJSON and
 * FromJSON round-trip spawnWeaponPrefab, attachTo and weaponOptions on top of the base fields.
 */
using UnityEngine;

public class BufWeapon : BufBase
{
    public WeaponBase weaponPrefab;

    /// <summary>
    /// Only SetOwner assigns this here, and only when spawnWeaponPrefab is on. Otherwise Apply and
    /// Remove act only if it was set from outside.
    /// </summary>
    public WeaponBase weaponInstance;

    protected EntityController ownerEntity;

    [EnumFlag("Weapon Options")]
    public BufWeaponOptions weaponOptions;

    public bool spawnWeaponPrefab = true;
    public Socket attachTo = Socket.CENTER;

    public override BufBaseState GetInitialState(StatBase stats, Component activator)
    {
        BufWeaponState bufWeaponState = new BufWeaponState();

        AssignStateValues(bufWeaponState, stats, activator);

        return bufWeaponState;
    }

    public virtual void AssignStateValues(BufWeaponState state, StatBase stats, Component activator)
    {
        // statChar is null when the stats are not a StatCharacter. Apply then takes the plain
        // FireWeapon branch.
        state.statChar = stats as StatCharacter;
        state.activator = activator;
    }

    public class BufWeaponState : BufBaseState
    {
        public StatCharacter statChar;
        public Component activator;
    }

    public override void SetOwner(StatCharacter o)
    {
        base.SetOwner(o);

        // If the base call left owner null, the nearest StatCharacter among this object's parents
        // is used.
        if (owner == null)
        {
            owner = GetComponentInParent<StatCharacter>();
        }

        if (owner != null)
        {
            ownerEntity = owner.GetComponent<EntityController>();

            if (spawnWeaponPrefab)
            {
                if (weaponPrefab != null)
                {
                    weaponInstance = (WeaponBase)Instantiate(weaponPrefab);
                    // Passing false keeps the prefab's local position, rotation and scale relative
                    // to the owner instead of its world pose.
                    weaponInstance.transform.SetParent(owner.transform, false);

                    if (ownerEntity != null)
                    {
                        ownerEntity.DynamicWeaponSlots.Add(weaponInstance);
                    }
                    weaponInstance.Init();
                }
            }

            if (ownerEntity != null && weaponInstance != null)
            {
                // With CENTER the weapon stays where the SetParent above put it. Any other socket
                // reparents it through SceneUtils onto the entity's socket.
                if (attachTo != Socket.CENTER)
                {
                    SceneUtils.AttachToSocket(ownerEntity.transform, attachTo, weaponInstance.transform);
                }
            }
        }
    }

    public override JSONObject ToJSON()
    {
        JSONObject weaponJSON = base.ToJSON();

        // The bool is written as its string form, "True" or "False". FromJSON reads it back with
        // bool.TryParse, and also accepts a real JSON bool.
        weaponJSON.AddField("spawnWeaponPrefab", spawnWeaponPrefab.ToString());

        weaponJSON.AddField(
            "attachTo", 
            attachTo.ToString());

        // The flags go out as their integer value, so a set with bits 1 and 4 is written as 5.
        weaponJSON.AddField(
            "weaponOptions",
            (int)weaponOptions);

        return weaponJSON;
    }

    public override void FromJSON(JSONObject bufJSON, bool fetchingStats = false)
    {
        base.FromJSON(bufJSON, fetchingStats);

        for (int i = 0; i < bufJSON.list.Count; ++i)
        {
            string key = bufJSON.keys[i];
            JSONObject val = bufJSON.list[i];

            if (key == "spawnWeaponPrefab")
            {
                if (val.type == JSONObject.Type.STRING)
                {
                    // If the string doesn't parse, TryParse sets the field to false and does not
                    // keep its old value.
                    bool.TryParse(val.str, out spawnWeaponPrefab);
                }
                else
                {
                    spawnWeaponPrefab = val.b;
                }
            }
            else if (key == "attachTo")
            {
                // Socket.CENTER is given as the fallback for a string that names no socket.
                attachTo = StatBase.ConvertStringToEnumType<Socket>(val.str, Socket.CENTER);
            }
            else if (key == "weaponOptions")
            {
                // The JSON number is stored as a float and is truncated to int before the flag
                // cast.
                weaponOptions = (BufWeaponOptions)((int)(val.n + Mathf.Epsilon));
            }
        }
    }

    protected void OnDestroy()
    {
        // Cleanup runs only when this buf spawns its own copy. A weapon assigned from outside is
        // neither unregistered nor destroyed here.
        if (spawnWeaponPrefab)
        {
            if (weaponInstance != null)
            {
                if (ownerEntity != null)
                {
                    ownerEntity.DynamicWeaponSlots.Remove(weaponInstance);
                }

                weaponInstance.CleanUp();
                Destroy(weaponInstance.gameObject);
                weaponInstance = null;
            }
        }
    }

    public override void Apply(BufBaseState baseState, bool everApplied)
    {
        if (weaponInstance != null)
        {
            BufWeaponState bufWeaponState = baseState as BufWeaponState;

            // The targeted path needs a character on the state, a WeaponProjectile instance and
            // the ProjectileSpawnAtTarget flag. Missing any of these falls through to a plain fire
            // with no stat target.
            if (bufWeaponState.statChar != null && weaponInstance is WeaponProjectile && IsWeaponOptionSet(BufWeaponOptions.ProjectileSpawnAtTarget))
            {
                WeaponProjectile projectileWeapon = weaponInstance as WeaponProjectile;

                EntityControllerBase entityController = bufWeaponState.statChar.GetComponent<EntityControllerBase>();
                // The aim goes to the target entity's Center when it has a controller, else to its
                // transform position. The direction passed on is the raw offset from the weapon,
                // not normalized.
                Vector3 targetPos = (entityController != null ? entityController.Center : bufWeaponState.statChar.transform.position);

                projectileWeapon.NotifyShot(0);
                projectileWeapon.FireAllProjectiles(1f, targetPos - weaponInstance.transform.position);
            }
            else
            {
                weaponInstance.FireWeapon((StatBase)null, 1f);
            }
        }
    }

    /// <summary>
    /// Nothing happens over time. The weapon fires once per Apply and stops in Remove.
    /// </summary>
    public override void ApplyInterval(BufBaseState state, float percentNow, float percentPrev)
    {

    }

    public override void Remove(BufBaseState state, float percent, bool final)
    {
        if (weaponInstance != null)
        {
            weaponInstance.StopWeapon();
        }
    }

    public bool IsWeaponOptionSet(BufWeaponOptions option)
    {
        // Returns true if any bit of the given option is set, so a multi-bit option matches on
        // partial overlap.
        return ((weaponOptions & option) != 0);
    }

   
}
