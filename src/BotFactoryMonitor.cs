/*
 * Counts deaths reported by a list of bot factories. After each death it compares the running
 * count against amount with the chosen operator. When the comparison holds, it sends an Activate
 * message to this object and activates every linked Activatable. With amount 3, Equal fires only
 * on the third death, while Greater_Equal fires on the third and every later death.
 */
using UnityEngine;

public class BotFactoryMonitor : EventMonitor
{
	public BotFactory[] botFactoryList;

	private int deathCount;

	private void Start()
	{
		for (int i = 0; i < botFactoryList.Length; i++)
		{
			// Unsubscribing first matters because Init calls Start again; without it each Init
			// would double-count deaths.
			botFactoryList[i].onDied -= OnDied;
			botFactoryList[i].onDied += OnDied;
		}
	}

	public override void Init()
	{
		base.Init();
		Start();
	}

	private void Update()
	{
	}

	private void OnDied()
	{
		deathCount++;
		bool conditionMet = false;
		if (Operator == OPERATORS.Equal)
		{
			if (deathCount == amount)
			{
				conditionMet = true;
			}
		}
		else if (Operator == OPERATORS.Greater)
		{
			if (deathCount > amount)
			{
				conditionMet = true;
			}
		}
		else if (Operator == OPERATORS.Less)
		{
			if (deathCount < amount)
			{
				conditionMet = true;
			}
		}
		else if (Operator == OPERATORS.Greater_Equal)
		{
			if (deathCount >= amount)
			{
				conditionMet = true;
			}
		}
		else if (Operator == OPERATORS.Less_Equal && deathCount <= amount)
		{
			conditionMet = true;
		}
		if (conditionMet)
		{
			SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
			if (activators != null && activators.Length > 0)
			{
				for (int i = 0; i < activators.Length; i++)
				{
					activators[i].Activate();
				}
			}
		}
	}

	public override void ResetRuntime()
	{
		// Only the count is reset; factory subscriptions stay in place.
		deathCount = 0;
	}
}
