using System.Collections;
using UnityEngine;

/// <summary>
/// Something spawned into a level that goes away on its own: DelayedDestroy releases it a frame
/// later, back to the spawn pool of the factory that spawned it, or destroys it when there is
/// none.
/// </summary>
public class Spawnable : MonoBehaviour
{
	public BotFactory Factory { get; set; }

	public void DelayedDestroy()
	{
		// An inactive object runs no coroutine, so it is released at once.
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(ReleaseNextFrame());
		}
		else
		{
			Release();
		}
	}

	protected IEnumerator ReleaseNextFrame()
	{
		yield return null;
		Release();
	}

	protected void Release()
	{
		if (Factory != null)
		{
			FactoryPoolGroup poolGroup = Factory.PoolGroup;
			Factory = null;
			GameObjectFactory.DespawnGameObject(transform, poolGroup);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
