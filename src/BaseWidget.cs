using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A part of a window, spawned by WidgetDB into one of the window's widget frames. The window
/// calls Init once, then UpdateDisplay with its scene's UI state whenever it refreshes.
/// </summary>
public class BaseWidget : MonoBehaviour
{
	/// <summary>
	/// The window this widget belongs to; widgets push their vars and ask for refreshes through it.
	/// </summary>
	protected BaseWindow parentWin;

	/// <summary>
	/// Called by WidgetDB before the widget is parented into its frame.
	/// </summary>
	public virtual void Init(BaseWindow win, string sKey)
	{
		parentWin = win;
	}

	/// <summary>
	/// uiState is the window scene's current UI state, or null when there is no UIStateManager.
	/// </summary>
	public virtual void UpdateDisplay(Dictionary<string, string> uiState)
	{
	}
}
