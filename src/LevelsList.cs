using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The level prefabs of the game (Resources/Levels/LevelsList). LevelLoader instantiates the one
/// whose name is the LevelDetails' prefabName.
/// </summary>
public class LevelsList : ScriptableObject
{
	public List<Level> levelsList = new List<Level>();
}
