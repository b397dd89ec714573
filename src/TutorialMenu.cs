using System;
using UnityEngine;

/// <summary>
/// The tutorial overlay under the MenuUIManager. Each tutorial is a child object named after its
/// TutorialId (or its number, for ids beyond the enum), authored with its own pages and a button
/// that calls EndTutorial. A tutorial without such a child ends at once. A tutorial shown for an
/// owner also ends when that owner is destroyed.
/// </summary>
public class TutorialMenu : MonoBehaviour
{
	public delegate void TutorialEvent();

	public static event TutorialEvent OnTutorialEnd;

	protected GameObject currentPage;
	protected Component currentOwner;
	protected bool hasOwner;

	public bool IsShowing { get; protected set; }

	public void ShowTutorial(int tutorialId, Component owner)
	{
		string pageName = Enum.IsDefined(typeof(TutorialId), tutorialId) ? ((TutorialId)tutorialId).ToString() : tutorialId.ToString();
		Transform page = SceneUtils.GetChildByName(transform, pageName, true);

		IsShowing = true;
		if (page == null)
		{
			EndTutorial();
			return;
		}

		currentPage = page.gameObject;
		currentOwner = owner;
		hasOwner = (owner != null);
		gameObject.SetActive(true);
		currentPage.SetActive(true);
	}

	public void EndTutorial()
	{
		if (currentPage != null)
		{
			currentPage.SetActive(false);
		}
		currentPage = null;
		currentOwner = null;
		hasOwner = false;

		if (IsShowing)
		{
			IsShowing = false;
			RaiseTutorialEnd();
		}
	}

	// Also used by TutorialManager for a tutorial that has no menu to show it in.
	public static void RaiseTutorialEnd()
	{
		if (OnTutorialEnd != null)
		{
			OnTutorialEnd();
		}
	}

	void Update()
	{
		if (IsShowing && hasOwner && currentOwner == null)
		{
			EndTutorial();
		}
	}

	void OnDestroy()
	{
		EndTutorial();
	}
}
