/*
 * A marker component that carries one flag, ignoreInMenuManager, which is on by default.
 */
using UnityEngine;

public class CanvasGroupCompanion : MonoBehaviour
{
	public	bool	ignoreInMenuManager = true;
}
