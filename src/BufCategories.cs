/*
 * Builds buff categories once. It instantiates every concrete subclass of BufCategories in the
 * same assembly by type name and lets each one add its own through CreateMoreBufCategories. It
 * then creates the four base categories.
 */
using System;
using System.Reflection;
using UnityEngine;

public class BufCategories : ScriptableObject
{
    public static bool hasCreated = false;
    public BufCategories() {}

    static BufCategories()
    {
    }

    public static void CreateBufCategories()
    {
        if (!hasCreated)
        {
            Type baseType = typeof(BufCategories);
            Assembly assembly = baseType.Assembly;
            Type[] types = assembly.GetTypes();
            foreach (Type derivedType in types)
            {
                if (derivedType.IsSubclassOf(baseType) && !derivedType.IsAbstract)
                {
                    BufCategories cat = CreateInstance(derivedType.Name) as BufCategories;
                    cat.CreateMoreBufCategories();
                }
            }

            // build any "base-game" buffs here
            new BufGroup.BufCategory("Heals", BufGroup.ApplicationType.STRONGEST);
            new BufGroup.BufCategory("Stuns", BufGroup.ApplicationType.REFRESH);
            new BufGroup.BufCategory("Poisons", BufGroup.ApplicationType.STRONGEST);
            new BufGroup.BufCategory("Burns", BufGroup.ApplicationType.STRONGEST);

            // Set only after all categories are built, so later calls return without creating them
            // again.
            hasCreated = true;
        }
    }

    /// <summary>
    /// Empty by default; subclasses override it to create their own categories.
    /// </summary>
    public virtual void CreateMoreBufCategories()
    {
    }
}
