/*
 * Inspector attribute that carries an optional enum name for a property drawer to read.
 */
using UnityEngine;

public class EnumFlagAttribute : PropertyAttribute
{
    public EnumFlagAttribute() { }

    public EnumFlagAttribute(string name)
    {
        enumName = name;
    }

    public string enumName;
}
