/*
 * Polls the current daily quests every 0.1 seconds while enabled. It shows the call-to-action
 * image if any quest is completed, and it disables and greys the button when there are no active
 * quests.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestButtonEnabler : MonoBehaviour
{
	public Button myButton;

	public Text myButtonTitle;

	public Image myCallToAction;

	private void OnEnable()
	{
		StartCoroutine(CheckActiveQuests());
	}

	private void OnDisable()
	{
		// Stops the polling loop, and OnEnable starts a fresh one the next time the object is
		// enabled.
		StopAllCoroutines();
	}

	private IEnumerator CheckActiveQuests()
	{
		while (true)
		{
			List<DailyQuests.BaseQuest> quests = DailyQuests.GetCurrentActiveQuests();
			bool areAnyFinished = false;
			// The loop keeps scanning after a completed quest is found, which only affects cost,
			// not the result.
			foreach (DailyQuests.BaseQuest quest in quests)
			{
				if (quest.IsCompleted())
				{
					areAnyFinished = true;
				}
			}
			myCallToAction.gameObject.SetActive(areAnyFinished);
			if (quests.Count <= 0)
			{
				myButton.interactable = false;
				myButtonTitle.color = Color.grey;
			}
			else
			{
				myButton.interactable = true;
				myButtonTitle.color = Color.white;
			}
			yield return StartCoroutine(TimeScaleManager.WaitForRealSeconds(0.1f));
		}
	}
}
