using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A part of a character/level panel (the level-up window's widgets). The panel first calls Init
/// on every widget with the character, the level and extra name/value pairs, then UpdateDisplay.
/// </summary>
public class BaseWidgetUI : MonoBehaviour
{
	/// <summary>
	/// Callers pass the pairs by name, so the third parameter keeps the name dictionaryPassValue_n.
	/// </summary>
	public virtual void Init(CharacterJaltaria c, LevelDetails l, Dictionary<string, string> dictionaryPassValue_n)
	{
	}

	public virtual void UpdateDisplay()
	{
	}
}
