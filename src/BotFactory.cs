/*
 * Spawner for bots. Each spawned NPCController is linked back to this factory, given the loot
 * override, spawn metadata and spawn point, then initialized and given spawn params, patrol points
 * and event bufs, and finally announced to the metadata and onSpawned. Death or destruction of a
 * bot removes it from the factory through subscribed handlers. Removal and CleanUp clear each
 * bot's back-references, and CleanUp also unsubscribes every live bot.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class BotFactory : GameObjectFactory
{
  public NavPoint[] patrolLocations;
  public OnBotSpawned onSpawned;
  public OnBotDied onDied;
  public BotSpawnMetaData spawnMetaData; // optional metadata class that links a bot to a spawner

  public bool removeBotObjective = false;
  public NPCController.PatrolPointTraversal patrolMethod = NPCController.PatrolPointTraversal.OSCILLATE;

  [LootTable]
  public string lootTableOverride = string.Empty;
  [HideInInspector]
  public List<BotSpawnParam> spawnParams = new List<BotSpawnParam>();

  public override FactoryPoolGroup PoolGroup { get { return FactoryPoolGroup.Bots; } }

  /// <summary>
  /// Renderers are kept enabled and the disable is not instant. Null list entries are skipped.
  /// </summary>
  public void EnableAI(bool enable)
  {
    for (int i = 0; i < gameObjectList.Count; ++i)
    {
      if (gameObjectList[i] == null) continue;
      NPCController bot = gameObjectList[i].GetComponent<NPCController>();
      if (bot != null)
      {
        bot.EnableAI(enable, true, false);
      }
    }
  }

  public override void HandleGameObjectRemoved(Transform gObjTrans)
  {
    base.HandleGameObjectRemoved(gObjTrans);
    // Base removal runs before the null check, so it also sees a null transform.
    if (gObjTrans == null) return;

    NPCController bot = gObjTrans.GetComponent<NPCController>();
    if (bot != null)
    {
      if (spawnMetaData != null)
      {
        spawnMetaData.OnBotRemoved(bot, this);
      }

      // Clears the back-references so a removed bot no longer points at this factory or its spawn
      // point.
      bot.factory = null;
      bot.spawnPoint = null;
    }
  }

  /// <summary>
  /// Observers are notified before the bot is removed. Dropping the handler keeps a reused bot from
  /// reporting its death here twice.
  /// </summary>
  private void OnBotDied(EntityController controller)
  {
    if (onDied != null)
    {
      onDied();
    }

    NPCController bot = controller as NPCController;
    if (bot != null)
    {
      bot.onDied -= OnBotDied;
    }

    RemoveGameObject(controller.transform, false);
  }

  private void OnBotDestroy(NPCController controller)
  {
    // With Unity's overloaded ==, this == null is true once the factory object is destroyed, so a
    // late callback does nothing.
    if (controller == null || this == null || gameObject == null) return;

    controller.onDied -= OnBotDied;
    controller.onNPCDestroy -= OnBotDestroy;

    RemoveGameObject(controller.transform, true);
  }

  public override void Activate()
  {
    if (isDisabled)
    {
      return;
    }

    // Walks backwards so RemoveAt does not skip entries. With [deadA, B], B is kept at i=1 and
    // deadA is removed at i=0.
    for (int i = gameObjectList.Count - 1; i >= 0; --i)
    {
      if (gameObjectList[i] != null)
      {
        NPCController bot = gameObjectList[i].GetComponent<NPCController>();
        if (bot != null && bot.IsDead)
        {
          gameObjectList.RemoveAt(i);
        }
      }
    }

    base.Activate();
  }

  public override void CleanUp()
  {
    for (int i = 0; i < gameObjectList.Count; ++i)
    {
      if (gameObjectList[i] == null) continue;
      NPCController bot = gameObjectList[i].GetComponent<NPCController>();
      if (bot != null)
      {
        bot.onDied -= OnBotDied;
        bot.onNPCDestroy -= OnBotDestroy;
        bot.CleanUp();

        bot.factory = null;
        bot.spawnPoint = null;
      }
    }
    base.CleanUp();
  }

  public override void HandleGameObjectSpawned(Transform spawned, NavPoint spawnPoint)
  {
    base.HandleGameObjectSpawned(spawned, spawnPoint);
    NPCController bot = spawned.GetComponent<NPCController>();

    // Links and the loot override are set before Init, and spawn params are applied after it.
    bot.lootTableOverride = lootTableOverride;
    bot.SpawnMetaData = spawnMetaData;
    bot.spawnPoint = spawnPoint;
    bot.factory = this;
    bot.RestoreAnimators();
    bot.Init();
    bot.ApplySpawnParams(spawnParams);
    // Removing each handler before adding it keeps a pooled bot that is spawned again from
    // stacking subscriptions.
    bot.onDied -= OnBotDied;
    bot.onDied += OnBotDied;
    bot.onNPCDestroy -= OnBotDestroy;
    bot.onNPCDestroy += OnBotDestroy;

    if (removeBotObjective)
    {
      Objective botObjective = bot.GetComponent<Objective>();
      if (botObjective != null)
      {
        Destroy(botObjective);
      }
    }

    bot.patrolPointTraversal = patrolMethod;
    // An empty array is still passed when no locations are set, so SetPatrolLocations is always
    // called.
    if (patrolLocations.Length > 0)
    {
      bot.SetPatrolLocations(patrolLocations);
    }
    else
    {
      bot.SetPatrolLocations(new NavPoint[0]);
    }

    // Counted only in endless-dasher mode, after the player has entered this factory's segment,
    // and only for bots that count as kills.
    if (Level.Instance != null &&
        Level.Instance.GameMode == GameMode.ENDLESS_DASHER &&
        owningLevelSegment != null &&
        owningLevelSegment.PlayerHasEntered &&
        bot.countsAsBotKill)
    {
      ++Level.Instance.botSpawnCount; // As these bots are killed, they don't get replaced, so we have to keep track of the bot spawn count manually.
    }

    // A BufManager is added when missing, so the event bufs always have a component to land on.
    BufManager bufManager = bot.GetComponent<BufManager>();
    if (bufManager == null)
    {
      bufManager = bot.gameObject.AddComponent<BufManager>();
    }
    EventManager.SpawnEventBufs(bufManager, EventManager.BufLocations.BOTS);

    if (bot.weaponSlots != null)
    {
      foreach (WeaponBase weapon in bot.weaponSlots)
      {
        if (weapon != null)
        {
          BufManager weaponBufManager = weapon.GetComponent<BufManager>();
          if (weaponBufManager == null)
          {
            weaponBufManager = weapon.gameObject.AddComponent<BufManager>();
          }
          EventManager.SpawnEventBufs(weaponBufManager, EventManager.BufLocations.BOT_WEAPONS);
        }
      }
    }

    // Metadata is notified before onSpawned, and facing is updated last, after all setup.
    if (spawnMetaData != null)
    {
      spawnMetaData.OnBotSpawned(bot, this);
    }
    if (onSpawned != null)
    {
      onSpawned(bot);
    }

    bot.UpdateFacingDirection(null);
  }
}
