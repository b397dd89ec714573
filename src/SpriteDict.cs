/*
 * Turns the inspector's key and sprite pairs into a lookup that is built on the first request, or
 * early in Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteDict: MonoBehaviour {
	
	[System.Serializable]
	public class NamedSpriteEntry
	{
		public string key;
		public Sprite sprite;
	}
	
	public NamedSpriteEntry[] spriteEntries;
	
	protected Dictionary<string, Sprite> spriteDict;
	
	public Dictionary<string, Sprite> GetSpriteDict()
	{
		// A dictionary that is still empty gets rebuilt on every call.
		if(spriteDict == null || spriteDict.Count <= 0)
		{
			spriteDict = new Dictionary<string, Sprite>();
			foreach(NamedSpriteEntry entry in spriteEntries)
			{
				// When two entries share a key, the later entry replaces the earlier one.
				spriteDict[entry.key] = entry.sprite;
			}
		}
		return spriteDict;
	}
	
	void Start()
	{
		GetSpriteDict();
	}
	
}
