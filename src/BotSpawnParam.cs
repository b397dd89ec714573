/*
 * Named float values stored on a factory. Lookup by name returns the first match, or the default
 * when the list is null or has no match.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BotSpawnParam
{
  public string name;
  public float value;

  public static float FindSpawnParam(string name, float defaultValue, List<BotSpawnParam> spawnParams)
  {
    if (spawnParams != null)
    {
      for (int i = 0; i < spawnParams.Count; ++i)
      {
        if (spawnParams[i] != null &&
           spawnParams[i].name == name)
        {
          return spawnParams[i].value;
        }
      }
    }
    return defaultValue;
  }

  public static int FindSpawnParam(string name, int defaultValue, List<BotSpawnParam> spawnParams)
  {
    // The cast truncates toward zero, so 2.9 becomes 2 and -1.5 becomes -1.
    return (int)FindSpawnParam(name, (float)defaultValue, spawnParams);
  }

  public static bool FindSpawnParam(string name, bool defaultValue, List<BotSpawnParam> spawnParams)
  {
    // True only for a stored value above zero: 0.5 gives true, while 0 and -1 give false.
    return FindSpawnParam(name, defaultValue ? 1f : 0f, spawnParams) > 0f;
  }
};
