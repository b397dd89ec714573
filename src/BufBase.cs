/*
 * Buff components share serialization here. ToJSON writes a className plus the common fields. The
 * static FromJSON uses that className to add the matching component through a lazily built
 * factory, and the instance FromJSON then fills it in. At run time a caller gets per-activation
 * state from GetInitialState and passes it back to Apply, ApplyInterval and Remove, which
 * subclasses implement. SetOwner supplies the owner, and statName the stat label, that subclasses
 * read.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

public abstract class BufBase : MonoBehaviour
{
    /// <summary>
    /// Starts as the hash of a newly generated GUID; FromJSON replaces it with the stored id, so a
    /// reloaded buff keeps the id it was saved with.
    /// </summary>
    [HideInInspector] [SerializeField] private int bufId = Guid.NewGuid().GetHashCode();
    public bool displayToolTip = true;
    public string customToolTipKey = string.Empty;

    /// <summary>
    /// This bit is set on the managed operations, so ADD_MANAGED is 4, SUBTRACT_MANAGED is 5 and
    /// MOD_MANAGED is 6; masking it off yields the plain operation.
    /// </summary>
    private const int BufOperationManagedFlag = 0x04;

    public enum BufOperation
    {
        [XmlEnum]
        ADD = 0,
        [XmlEnum]
        SUBTRACT = 1,
        [XmlEnum]
        MOD = 2,
        [XmlEnum]
        ADD_MANAGED = (ADD | BufOperationManagedFlag),
        [XmlEnum]
        SUBTRACT_MANAGED = (SUBTRACT | BufOperationManagedFlag),
        [XmlEnum]
        MOD_MANAGED = (MOD | BufOperationManagedFlag),
    }

    protected static ComponentFactory<BufBase> factory;
    /// <summary>
    /// Built on first access; only the types registered here can be recreated by className in the
    /// static FromJSON.
    /// </summary>
    public static ComponentFactory<BufBase> Factory
    {
        get
        {
            if (factory == null)
            {
                factory = new ComponentFactory<BufBase>();
                factory.RegisterComponentType<BufDamage>();
                factory.RegisterComponentType<BufFloat>();
                factory.RegisterComponentType<BufHeal>();
                factory.RegisterComponentType<BufInt>();
                factory.RegisterComponentType<BufInterrupt>(managed:false);
                factory.RegisterComponentType<BufKnockback>(managed:false);
                factory.RegisterComponentType<BufVFX>(managed:false);
                factory.RegisterComponentType<BufDamageJaltaria>();
                factory.RegisterComponentType<BufFlash>(managed:false);
                factory.RegisterComponentType<BufPower>();
                factory.RegisterComponentType<BufVfxJaltaria>(managed:false);
                factory.RegisterComponentType<BufVfxWithRotationFromCC>(managed:false);
                factory.RegisterComponentType<BufWeapon>(managed: false);
                factory.RegisterComponentType<BufObjectToggler>(managed: false);
                factory.RegisterComponentType<BufCameraShake>(managed: false);
                factory.RegisterComponentType<BufTimeDilation>(managed: false);
                factory.RegisterComponentType<BufExecutePetAbility>(managed: false);
                factory.RegisterComponentType<BufMaterialFloatParam>(managed: false);
            }
            return factory;
        }
    }

    public static BufOperation ConvertStringToBufOperation(string text)
    {
        return StatBase.ConvertStringToEnumType(text, BufOperation.ADD);
    }

    /// <summary>
    /// Tests the managed bit: MOD_MANAGED gives 6 &amp; 4, which is nonzero, while MOD gives 2
    /// &amp; 4, which is zero.
    /// </summary>
    public static bool IsBufOpManaged(BufOperation op)
    {
        return ((int)op & BufOperationManagedFlag) != 0;
    }

    public int BufId { get { return bufId; } }

    public abstract class BufBaseState
    {
        protected BufBaseState() { }
    }

    [HideInInspector]
    public string statName;
    protected StatBase.StatInfo label;
    protected StatCharacter owner;

    protected virtual void Awake()
    {
        // label is only built when a name is set; FromJSON rebuilds it whenever it loads a stat
        // name.
        if (statName != null)
        {
            label = new StatBase.StatInfo(statName, TypeCode.Object);
        }
    }

    public virtual void SetOwner(StatCharacter o)
    {
        owner = o;
    }

    public virtual JSONObject ToJSON()
    {
        Factory.ValidateComponentTypeRegistered(GetType());
        JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
        data.AddField("className", GetType().Name);
        data.AddField("stat", statName);
        data.AddField("bufId", bufId.ToString());

        // Written only when false, so a missing key reads back as the default true; it is stored
        // as text for bool.Parse in FromJSON.
        if (!displayToolTip)
        {
            data.AddField("displayToolTip", displayToolTip.ToString());
        }

        if (customToolTipKey != null && customToolTipKey.Length > 0)
        {
            data.AddField("customToolTipKey", customToolTipKey.ToString());
        }

        return data;
    }

    public virtual void FromJSON(JSONObject bufJSON, bool fetchingStats = false)
    {
        // keys and list are walked in parallel and unknown keys are skipped, which lets subclasses
        // scan the same object for their own fields after calling this.
        for (int i = 0; i < bufJSON.list.Count; ++i)
        {
            string key = bufJSON.keys[i];
            JSONObject field = bufJSON.list[i];
            switch (key)
            {
                case "stat":
                    statName = field.str;
                    label = new StatBase.StatInfo(statName, TypeCode.Object);
                    break;

                case "bufId":
                    bufId = int.Parse(field.str);
                    break;

                case "displayToolTip":
                    displayToolTip = bool.Parse(field.str);
                    break;

                case "customToolTipKey":
                    customToolTipKey = field.str;
                    break;
            }
        }
    }

    public static BufBase FromJSON(GameObject gameObj, JSONObject bufJSON, bool fetchingStats = false)
    {
        JSONObject nameField = JsonUtils.FindKeyInJSON(bufJSON, "className", JSONObject.Type.STRING);
        if (nameField)
        {
            // The factory creates the component by name and the same JSON then fills it; a null
            // component is returned as is.
            BufBase comp = BufBase.Factory.AddComponent(nameField.str, gameObj, fetchingStats);
            if (comp != null)
            {
                comp.FromJSON(bufJSON, fetchingStats);
            }
            return comp;
        }
        return null;
    }

    /// <summary>
    /// Returns null unless overridden; the state-using subclasses cast this state back and skip
    /// their work when the cast fails.
    /// </summary>
    public virtual BufBaseState GetInitialState(StatBase stats, Component activator)
    {
        return null;
    }

    /// <summary>
    /// everApplied says whether this state was applied before; the percents give the slice an
    /// interval covers and the fraction Remove undoes.
    /// </summary>
    public abstract void Apply(BufBaseState state, bool everApplied);
    public abstract void ApplyInterval(BufBaseState state, float percentNow, float percentPrev);
    public abstract void Remove(BufBaseState state, float percent, bool final);
}
