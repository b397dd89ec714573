/*
 * Keeps a LineRenderer stretched between two transforms every frame and, when a prefab is given,
 * runs a line-shaped effect along the same segment. Setup is deferred to the first Update. If no
 * beam is assigned, it asks the required GameObjectFactory to spawn one and receives it through
 * HandleSpawn. Disabling or resetting destroys the effect, hides the beam and clears initialized,
 * so the next Update rebuilds everything. Disabling defers the factory cleanup to the end of the
 * frame, while ResetRuntime cleans up at once.
 */
using UnityEngine;
using System.Collections;
using Xft;

[RequireComponent(typeof(GameObjectFactory))]
public class BeamUpdater : MonoBehaviour
{
	public LineRenderer beamToUpdate;

	public Transform beamBeginTransform;

	public Transform beamEndTransform;

	public XffectComponent beamEffectPrefab;

	protected XffectComponent beamEffect;

	protected bool initialized;

	private void Init()
	{
		initialized = true;
		if (beamToUpdate == null)
		{
			GameObjectFactory factory = gameObject.GetComponent<GameObjectFactory>();
			if (factory != null)
			{
				factory.RequestSpawn(HandleSpawn);
			}
		}
		if (beamEffectPrefab != null)
		{
			beamEffect = (XffectComponent)Object.Instantiate(beamEffectPrefab);
			beamEffect.gameObject.SetActive(false);
		}
	}

	public void HandleSpawn(Transform spawned)
	{
		if (beamToUpdate == null)
		{
			beamToUpdate = spawned.GetComponent<LineRenderer>();
			beamToUpdate.gameObject.SetActive(true);
		}
	}

	private void Update()
	{
		if (!initialized)
		{
			Init();
		}
		else if (beamToUpdate != null && beamBeginTransform != null && beamEndTransform != null)
		{
			beamToUpdate.SetPosition(0, beamBeginTransform.position);
			beamToUpdate.SetPosition(1, beamEndTransform.position);
			if (beamEffect != null)
			{
				// The effect is created inactive and is switched on only once the beam has both
				// endpoints to follow.
				if (!beamEffect.gameObject.activeSelf)
				{
					beamEffect.gameObject.SetActive(true);
					beamEffect.Active();
				}
				beamEffect.SetEmitterLine(beamBeginTransform.position, beamEndTransform.position);
			}
		}
	}

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
		LocalResetRuntime(false);
	}

	public void ResetRuntime()
	{
		LocalResetRuntime(true);
	}

	private void LocalResetRuntime(bool instant)
	{
		initialized = false;
		if (beamEffect != null)
		{
			beamEffect.StopEmit();
			Object.Destroy(beamEffect.gameObject);
			beamEffect = null;
		}
		if (beamToUpdate != null)
		{
			beamToUpdate.gameObject.SetActive(false);
			GameObjectFactory factory = base.gameObject.GetComponent<GameObjectFactory>();
			if (factory != null)
			{
				if (!instant && GameManager.Instance != null)
				{
					// The coroutine runs on GameManager because a coroutine started on this
					// component while it is being disabled would not run.
					GameManager.Instance.StartCoroutine(CleanUpFactory());
				}
				else
				{
					factory.CleanUp();
				}
			}
			beamToUpdate = null;
		}
	}

	private IEnumerator CleanUpFactory()
	{
		yield return new WaitForEndOfFrame();
		// Re-checks the component after the wait in case it was destroyed during that frame.
		if (this != null && base.gameObject != null)
		{
			GameObjectFactory factory = base.gameObject.GetComponent<GameObjectFactory>();
			if (factory != null)
			{
				factory.CleanUp();
			}
		}
	}
}
