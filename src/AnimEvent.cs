using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits next to an entity's animator and owns the effects its animation events spawn.
/// PreloadVfx fills the effect pool with them once per animator controller, so the first event
/// does not have to create them.
/// </summary>
public class AnimEvent : MonoBehaviour
{
	public VfxManager[] vfxPrefabs = new VfxManager[0];

	protected HashSet<string> preloadedControllers = new HashSet<string>();

	public void PreloadVfx(string controllerName)
	{
		if (!preloadedControllers.Add(controllerName))
		{
			return;
		}

		foreach (VfxManager prefab in vfxPrefabs)
		{
			if (prefab != null)
			{
				EntityController.FxPool.AdjustVfxManagerPoolSize(prefab.transform, 1, true);
			}
		}
	}
}
