using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Box shown over the screen while the game waits for the server. It appears at once, blocking
/// input; its message appears only after a delay, so short waits show no text.
/// </summary>
public class WaitingBoxUI : MonoBehaviour
{
	public Text messageText;

	/// <summary>
	/// The slow-connection notice. It hides itself while this box is up.
	/// </summary>
	public SlowConnection slowConnectionIndicator;

	/// <summary>
	/// Shows the box; msg appears after textDelay seconds of real time, so it also shows while the
	/// game is paused.
	/// </summary>
	public void Display(string msg, float textDelay)
	{
		gameObject.SetActive(true);
		StopAllCoroutines();
		if (messageText != null)
		{
			messageText.text = msg;
			messageText.gameObject.SetActive(false);
			StartCoroutine(ShowTextAfterDelay(textDelay));
		}
	}

	public void Hide()
	{
		StopAllCoroutines();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Hooks the slow-connection notice up to this box and activates it, so it starts listening to
	/// ClientRequests' connection speed changes (it then hides until the connection is slow).
	/// </summary>
	public void InitForSlowConnections()
	{
		if (slowConnectionIndicator != null)
		{
			slowConnectionIndicator.waitingBox = this;
			slowConnectionIndicator.gameObject.SetActive(true);
		}
	}

	protected IEnumerator ShowTextAfterDelay(float textDelay)
	{
		float showTime = Time.realtimeSinceStartup + textDelay;
		while (Time.realtimeSinceStartup < showTime)
		{
			yield return null;
		}
		messageText.gameObject.SetActive(true);
	}
}
