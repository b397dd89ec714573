/*
 * Tracks the live bots spawned by one BotFactory and forwards a named event with a float parameter
 * to each tracked bot, one event on activation and another on deactivation. Bots are subscribed
 * once on spawn. When a bot dies or is destroyed, both handlers are removed and it is dropped from
 * the list. CleanUp deactivates first if still active, so the bots receive the deactivate event.
 */
using UnityEngine;
using System.Collections.Generic;

public class BotEventActivator : Activatable
{
	public string activateBotEvent = "[None]";

	public string deactivateBotEvent = "[None]";

	public BotFactory targetFactory;

	public float activateBotEventParam;

	public float deactivateBotEventParam;

	protected List<NPCController> bots = new List<NPCController>();

	private void Awake()
	{
		if (targetFactory != null)
		{
			// Removing before adding keeps the handler from being attached twice.
			targetFactory.onSpawned -= OnBotSpawned;
			targetFactory.onSpawned += OnBotSpawned;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (targetFactory != null)
		{
			targetFactory.onSpawned -= OnBotSpawned;
		}
	}

	private void OnBotSpawned(NPCController bot)
	{
		// The Contains check stops a bot reported twice from being listed or subscribed twice.
		if (bot != null && !bots.Contains(bot))
		{
			bot.onDied -= OnBotDied;
			bot.onDied += OnBotDied;
			bot.onNPCDestroy -= OnBotDestroy;
			bot.onNPCDestroy += OnBotDestroy;
			bots.Add(bot);
		}
	}

	private void OnBotDied(EntityController controller)
	{
		NPCController nPCController = controller as NPCController;
		if (nPCController != null)
		{
			nPCController.onDied -= OnBotDied;
			nPCController.onNPCDestroy -= OnBotDestroy;
			if (bots.Contains(nPCController))
			{
				bots.Remove(nPCController);
			}
		}
	}

	private void OnBotDestroy(NPCController bot)
	{
		if (bot != null)
		{
			bot.onDied -= OnBotDied;
			bot.onNPCDestroy -= OnBotDestroy;
			if (bots.Contains(bot))
			{
				bots.Remove(bot);
			}
		}
	}

	public override void Activate()
	{
		for (int i = 0; i < bots.Count; i++)
		{
			if (bots[i] != null)
			{
				// Bots get the event before base.Activate runs.
				bots[i].ProcessBotEvent(activateBotEvent, activateBotEventParam);
			}
		}
		base.Activate();
	}

	public override void Deactivate()
	{
		for (int i = 0; i < bots.Count; i++)
		{
			if (bots[i] != null)
			{
				bots[i].ProcessBotEvent(deactivateBotEvent, deactivateBotEventParam);
			}
		}
		base.Deactivate();
	}

	public override void CleanUp()
	{
		if (isActivated)
		{
			Deactivate();
		}
		base.CleanUp();
	}
}
