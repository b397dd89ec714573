/*
 * Holds a plain array of sprites that is set in the inspector.
 */
using UnityEngine;

public class SpriteList : MonoBehaviour {
	public Sprite[] spriteList;
}
