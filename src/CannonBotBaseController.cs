/*
 * A spawnable base that explodes on request. It waits a short random delay, spawns and starts an
 * explosion effect from the shared FX pool at its own pose, then calls DelayedDestroy.
 */
using System.Collections;
using UnityEngine;

public class CannonBotBaseController : Spawnable
{
    public Transform cannonAnchor;
    public VfxManager explodeFxPrefab;

    private Animator animController;

    public Animator AnimController {
        get { return animController; }
        set { animController = value; }
    }

    void Awake() {
        animController = GetComponentInChildren<Animator>();
    }

    public void Explode() {
        // Coroutines can't run on inactive objects, so an inactive base neither explodes nor gets
        // destroyed here.
        if (gameObject.activeInHierarchy) {
            StartCoroutine(ProcessExplode());
        }
    }
    protected IEnumerator ProcessExplode() {
        // The random 0.05 to 0.5 s delay staggers bases that are told to explode together.
        yield return new WaitForSeconds(Random.Range(0.05f, 0.5f));
        if (explodeFxPrefab != null) {
            Transform fx = EntityController.FxPool.Spawn(explodeFxPrefab.transform, transform.position, transform.rotation);
            VfxManager explodeEffect = fx.GetComponent<VfxManager>();
            explodeEffect.StartFx(0f, transform, EntityController.FxPool);
        }

        DelayedDestroy();
    }
}
