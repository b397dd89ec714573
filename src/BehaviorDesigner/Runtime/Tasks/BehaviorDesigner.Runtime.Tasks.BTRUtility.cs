/*
 * Lets a task push overridden values into a behavior's variables. Each typed override pairs a
 * source SharedVariable with its own typed shared value, seeded from the source's value when
 * constructed. BTRVariableMapping keeps four per-type lists of these overrides, merges them into
 * one list for iteration, and writes each override's value to a behavior by variable name.
 * OverrideExternalVariables holds one mapping and applies it to the behavior that owns the task
 * when the task starts.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BehaviorDesigner.Runtime.Tasks
{
    /// <summary>
    /// Base for typed overrides: variable is the source whose Name is the key when values are
    /// applied, and Value is the override value in its typed shared form.
    /// </summary>
    public abstract class BTRVariableOverride
    {
        public SharedVariable variable;
        public abstract SharedVariable Value { get; set; }
        public abstract System.Type ValueType { get; }

        /// <summary>
        /// The parameterless constructor leaves variable null; ApplyOverrides and ToString read
        /// variable.Name, so such an override needs variable assigned before use.
        /// </summary>
        public BTRVariableOverride() { variable = null; }

        public BTRVariableOverride(SharedVariable _variable)
        {
            variable = _variable;
        }
    }

    [System.Serializable]
    public class BTRFloatVariableOverride : BTRVariableOverride
    {
        public SharedFloat floatValue;

        public BTRFloatVariableOverride() { }

        public BTRFloatVariableOverride(SharedVariable _variable) : base(_variable)
        {
            // The source's current value is unboxed as float and converted to a SharedFloat; a
            // null variable, or a value boxed as any other type, throws here.
            floatValue = (SharedFloat)(float)variable.GetValue();
        }

        public override SharedVariable Value
        {
            get { return floatValue; }
            // The as cast stores null when given a shared value of another type, rather than
            // throwing.
            set { floatValue = value as SharedFloat; }
        }

        public override System.Type ValueType
        {
            get { return typeof(SharedFloat); }
        }
    }

    [System.Serializable]
    public class BTRIntVariableOverride : BTRVariableOverride
    {
        public SharedInt intValue;

        public BTRIntVariableOverride() { }

        public BTRIntVariableOverride(SharedVariable _variable) : base(_variable)
        {
            // Seeded the same way as the float override, so the boxed value must be exactly an
            // int.
            intValue = (SharedInt)(int)variable.GetValue();
        }

        public override SharedVariable Value
        {
            get { return intValue; }
            set { intValue = value as SharedInt; }
        }

        public override System.Type ValueType
        {
            get { return typeof(SharedInt); }
        }
    }

    [System.Serializable]
    public class BTRBoolVariableOverride : BTRVariableOverride
    {
        public SharedBool boolValue;

        public BTRBoolVariableOverride() { }

        public BTRBoolVariableOverride(SharedVariable _variable) : base(_variable)
        {
            // The boxed value must be a bool, or the unboxing cast throws.
            boolValue = (SharedBool)(bool)variable.GetValue();
        }

        public override SharedVariable Value
        {
            get { return boolValue; }
            set { boolValue = value as SharedBool; }
        }

        public override System.Type ValueType
        {
            get { return typeof(SharedBool); }
        }
    }

    [System.Serializable]
    public class BTRVector3VariableOverride : BTRVariableOverride
    {
        public SharedVector3 vector3Value;

        public BTRVector3VariableOverride() { }

        public BTRVector3VariableOverride(SharedVariable _variable) : base(_variable)
        {
            // The boxed value must be a Vector3, or the unboxing cast throws.
            vector3Value = (SharedVector3)(Vector3)variable.GetValue();
        }

        public override SharedVariable Value
        {
            get { return vector3Value; }
            set { vector3Value = value as SharedVector3; }
        }

        public override System.Type ValueType
        {
            get { return typeof(SharedVector3); }
        }
    }

    [System.Serializable]
    public class BTRVariableMapping
    {
        public Behavior behavior;
        public ExternalBehavior externalBehavior;
        public bool showExternalBehaviorInInspector = true;

        public List<BTRFloatVariableOverride> floatOverrides = new List<BTRFloatVariableOverride>();
        public List<BTRIntVariableOverride> intOverrides = new List<BTRIntVariableOverride>();
        public List<BTRBoolVariableOverride> boolOverrides = new List<BTRBoolVariableOverride>();
        public List<BTRVector3VariableOverride> vector3Overrides = new List<BTRVector3VariableOverride>();

        public BTRVariableMapping() { }

        public BTRVariableMapping(bool _showExternalBehaviorInInspector)
        {
            showExternalBehaviorInInspector = _showExternalBehaviorInInspector;
        }

        /// <summary>
        /// Builds a new list on every read, in the fixed order floats, ints, bools, then Vector3s;
        /// changing the returned list does not change the mapping.
        /// </summary>
        public List<BTRVariableOverride> Overrides
        {
            get
            {
                List<BTRVariableOverride> overrideList = new List<BTRVariableOverride>();
                foreach (BTRFloatVariableOverride floatOverride in floatOverrides)
                {
                    overrideList.Add(floatOverride as BTRVariableOverride);
                }
                foreach (BTRIntVariableOverride intOverride in intOverrides)
                {
                    overrideList.Add(intOverride as BTRVariableOverride);
                }
                foreach (BTRBoolVariableOverride boolOverride in boolOverrides)
                {
                    overrideList.Add(boolOverride as BTRVariableOverride);
                }
                foreach (BTRVector3VariableOverride vector3Override in vector3Overrides)
                {
                    overrideList.Add(vector3Override as BTRVariableOverride);
                }
                return overrideList;
            }
        }

        /// <summary>
        /// Removes the override from the list matching its runtime type and reports whether
        /// anything was removed; null, or an instance not in its list, gives false.
        /// </summary>
        public bool RemoveOverride(BTRVariableOverride variableOverride)
        {
            if (variableOverride is BTRFloatVariableOverride && floatOverrides.Contains(variableOverride as BTRFloatVariableOverride))
            {
                floatOverrides.Remove(variableOverride as BTRFloatVariableOverride);
                return true;
            }
            if (variableOverride is BTRIntVariableOverride && intOverrides.Contains(variableOverride as BTRIntVariableOverride))
            {
                intOverrides.Remove(variableOverride as BTRIntVariableOverride);
                return true;
            }
            if (variableOverride is BTRBoolVariableOverride && boolOverrides.Contains(variableOverride as BTRBoolVariableOverride))
            {
                boolOverrides.Remove(variableOverride as BTRBoolVariableOverride);
                return true;
            }
            if (variableOverride is BTRVector3VariableOverride && vector3Overrides.Contains(variableOverride as BTRVector3VariableOverride))
            {
                vector3Overrides.Remove(variableOverride as BTRVector3VariableOverride);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds to the matching typed list unless that exact instance is already there; the
        /// override classes do not override Equals, so a different instance with the same variable
        /// is still added.
        /// </summary>
        public bool AddOverride(BTRVariableOverride variableOverride)
        {
            if (variableOverride is BTRFloatVariableOverride && !floatOverrides.Contains(variableOverride as BTRFloatVariableOverride))
            {
                floatOverrides.Add(variableOverride as BTRFloatVariableOverride);
                return true;
            }
            if (variableOverride is BTRIntVariableOverride && !intOverrides.Contains(variableOverride as BTRIntVariableOverride))
            {
                intOverrides.Add(variableOverride as BTRIntVariableOverride);
                return true;
            }
            if (variableOverride is BTRBoolVariableOverride && !boolOverrides.Contains(variableOverride as BTRBoolVariableOverride))
            {
                boolOverrides.Add(variableOverride as BTRBoolVariableOverride);
                return true;
            }
            if (variableOverride is BTRVector3VariableOverride && !vector3Overrides.Contains(variableOverride as BTRVector3VariableOverride))
            {
                vector3Overrides.Add(variableOverride as BTRVector3VariableOverride);
                return true;
            }
            return false;
        }

        public void ClearOverrides()
        {
            floatOverrides.Clear();
            intOverrides.Clear();
            boolOverrides.Clear();
            vector3Overrides.Clear();
        }

        /// <summary>
        /// Writes each override's value into the given behavior under its source variable's name;
        /// the parameter, not the behavior field, is the target. Values are set in merged-list
        /// order, so when two overrides share a name the later one wins.
        /// </summary>
        public void ApplyOverrides(Behavior behavior)
        {
            List<BTRVariableOverride> overrideList = Overrides;
            for (int i = 0; i < overrideList.Count; i++)
            {
                behavior.SetVariableValue(overrideList[i].variable.Name, overrideList[i].Value.GetValue());
            }
        }

        public override string ToString()
        {
            // Builds one line per override, joined by newlines, for display.
            string overrideString = string.Empty;
            List<BTRVariableOverride> overrideList = Overrides;
            for (int i = 0; i < overrideList.Count; ++i)
            {
                if (i > 0)
                {
                    overrideString += "\n";
                }
                string name = overrideList[i].variable.Name;
                const int maxStrLen = 15;
                // Names of 15 or more characters are cut to 12 plus "...": "patrolSpeedMultiplier"
                // becomes "patrolSpeedM...".
                if (name.Length >= maxStrLen)
                {
                    name = name.Substring(0, maxStrLen - 3) + "...";
                }
                overrideString += name;
                // A star right after the name marks an override whose value differs from the
                // source variable's current value.
                if (!overrideList[i].variable.GetValue().Equals(overrideList[i].Value.GetValue()))
                {
                    overrideString += "*";
                }
                // Vector3 values are shown only as "Vec3"; other types print their value's
                // ToString.
                if (overrideList[i] is BTRVector3VariableOverride)
                {
                    overrideString += " = Vec3";
                }
                else
                {
                    overrideString += " = " + overrideList[i].Value.GetValue().ToString();
                }
                // A trailing star marks an override value that carries a non-null Name.
                if (overrideList[i].Value.Name != null)
                {
                    overrideString += "*";
                }
            }
            return overrideString;
        }
    }

    [TaskDescription("This task will override variables in an external behavior tree.")]
    [TaskIcon("BehaviorTreeReferenceIcon.png")]
    public class OverrideExternalVariables : Action
    {
        public BTRVariableMapping mapping = new BTRVariableMapping(true);

        /// <summary>
        /// Reset drops the external behavior reference and all overrides, leaving an empty mapping.
        /// </summary>
        public override void OnReset()
        {
            base.OnReset();
            mapping.externalBehavior = null;
            mapping.ClearOverrides();
        }

        public override void OnStart()
        {
            base.OnStart();
            // Overrides are written into this task's own Owner behavior, once per start.
            mapping.ApplyOverrides(this.Owner);
        }

        public override TaskStatus OnUpdate()
        {
            // All the work happens in OnStart, so each update finishes at once.
            return TaskStatus.Success;
        }
    }
}
