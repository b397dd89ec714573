using UnityEngine;

/// <summary>
/// The cryo panel's tier details; the panel reads whether it is shown from its active state.
/// </summary>
public class TierDetailsUI : MonoBehaviour
{
	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
