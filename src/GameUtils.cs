/*
 * Invokes every handler of a delegate through reflection and ORs their bool results; it returns
 * false for a null delegate or a non-bool return type.
 */
using System;
using UnityEngine;

public static class GameUtils
{
    public static bool CallDynamicDelegateBool(MulticastDelegate multicastDelegate, params object[] args)
    {
        bool result = false;
        if (multicastDelegate != null && multicastDelegate.Method.ReturnType == typeof(bool))
        {
            Delegate[] delegates = multicastDelegate.GetInvocationList();

            for (int i = 0; i < delegates.Length; i++)
            {
                // `|=` on bool does not short-circuit, so every handler runs even after one has
                // returned true.
                result |= (bool)delegates[i].DynamicInvoke(args);
            }
        }

        return result;
    }
}
