/*
 * Empty hooks that BotFactory calls as its linked bots spawn or are removed.
 */
using UnityEngine;

public class BotSpawnMetaData : MonoBehaviour
{
  public virtual void OnBotSpawned(NPCController bot, BotFactory factory)
  {
  }

  public virtual void OnBotRemoved(NPCController bot, BotFactory factory)
  {
  }
};
