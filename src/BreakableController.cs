/*
 * Breaks parts off an entity as its health falls. Each part has a health fraction, and once health
 * reaches that fraction the part plays an effect, is unparented, pushed along the last damager's
 * velocity and spun, then fades or is hidden. The first part still attached serves as the entity's
 * mesh, falling back to the original mesh when none remain. Init records each part's local
 * transform and subscribes to weapon damage to remember the damager. ResetRuntime and Cleanup put
 * every part back in its recorded place.
 */
using UnityEngine;
using System.Collections.Generic;

public class BreakableController : MonoBehaviour
{
  [System.Serializable]
  public class BreakableObject
  {
    public GameObject breakable;
    public VfxManager breakFxPrefab;
    /// <summary>
    /// Fraction of max health at or below which the part breaks. For example, 0.5 with a max of 200
    /// breaks at 100 or less.
    /// </summary>
    public float percentage = 0.5f;
    [HideInInspector]
    [System.NonSerialized]
    public Transform originalParent;
    [HideInInspector]
    [System.NonSerialized]
    public Vector3 originalLocalPosition;
    [HideInInspector]
    [System.NonSerialized]
    public Quaternion originalLocalRotation;
    [HideInInspector]
    [System.NonSerialized]
    public Vector3 originalLocalScale;
    [HideInInspector]
    [System.NonSerialized]
    public RigidbodyConstraints originalConstraints;
    [HideInInspector]
    [System.NonSerialized]
    public MaterialFade materialFade;
  }

  [HideInInspector]
  public EntityController entityController;
  public BreakableObject[] breakableList;
  /// <summary>
  /// Parts not yet broken, rebuilt from breakableList on every ResetRuntime.
  /// </summary>
  private List<BreakableObject> breakables = new List<BreakableObject>();
  public float force = 20.0f;

  protected EntityController lastDamager = null;
  protected GameObject originalMesh;

  /// <summary>
  /// Kept between breaks, so without a damager the previous direction, initially zero, is reused
  /// with jitter.
  /// </summary>
  Vector3 direction = Vector3.zero;

  public void Init(EntityController controller)
  {
    entityController = controller;
    originalMesh = entityController.mesh;

    // Unsubscribing first keeps a single handler when Init is called again.
    entityController.Stats.OnCharacterDamagedByWeapon -= OnDamaged;
    entityController.Stats.OnCharacterDamagedByWeapon += OnDamaged;

    // Local transforms are recorded only here. Every later restore returns a part to these values.
    foreach (var breakable in breakableList)
    {
      breakable.originalLocalPosition = breakable.breakable.transform.localPosition;
      breakable.originalLocalRotation = breakable.breakable.transform.localRotation;
      breakable.originalLocalScale = breakable.breakable.transform.localScale;
    }

    ResetRuntime();
  }

  public void ResetRuntime()
  {
    breakables.Clear();
    for (int i = 0; i < breakableList.Length; ++i)
    {
      breakables.Add(breakableList[i]);
    }
    RestoreBreakablesOriginalState();
    if (breakableList.Length > 0)
    {
      entityController.mesh = breakables[0].breakable;
    }
    else
    {
      entityController.mesh = originalMesh;
    }
  }

  public void OnHealthChanged(int delta, int newValue, int maxValue)
  {
    for (int i = 0; i < breakables.Count; ++i)
    {
      // With max 100 and percentage 0.3, the part breaks once health is 30 or less. Several parts
      // can break in a single call.
      if (newValue <= maxValue * breakables[i].percentage)
      {
        if (breakables[i].breakFxPrefab != null)
        {
          Transform fxTrans = EntityController.FxPool.SpawnWithParent(breakables[i].breakFxPrefab.transform, breakables[i].breakable.transform.parent);
          VfxManager fx = fxTrans.GetComponent<VfxManager>();
          fx.StartFx(0.0f, breakables[i].breakable.transform.parent, EntityController.FxPool);
        }

        // Only parts with a Rigidbody are detached and taken off the working list.
        if (breakables[i].breakable.GetComponent<Rigidbody>())
        {
          if (lastDamager != null)
          {
            direction = lastDamager.Velocity3D.normalized;
          }

          // Small random jitter on x and z only. If the damager is not moving, the impulse comes
          // almost entirely from this jitter.
          direction.x += Random.Range(-0.1f, 0.1f);
          direction.z += Random.Range(-0.1f, 0.1f);

          Vector3 torqueVector = new Vector3(
                Random.Range(-0.5f, 0.5f),
                Random.Range(-0.5f, 0.5f),
                Random.Range(-0.5f, 0.5f));

          // Constraints and parent are saved so a later restore can undo the detach.
          breakables[i].originalConstraints = breakables[i].breakable.GetComponent<Rigidbody>().constraints;
          breakables[i].breakable.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
          breakables[i].originalParent = breakables[i].breakable.transform.parent;
          breakables[i].breakable.transform.parent = null;
          breakables[i].breakable.GetComponent<Rigidbody>().AddForce(direction * force, ForceMode.Impulse);
          breakables[i].breakable.GetComponent<Rigidbody>().angularVelocity = torqueVector;

          breakables[i].materialFade = breakables[i].breakable.GetComponent<MaterialFade>();
          if (breakables[i].materialFade != null)
          {
            breakables[i].materialFade.enabled = true;
            // Fades that destroy their object are not hooked, so such parts are not restored when
            // their fade ends.
            if (!breakables[i].materialFade.destroyWhenFinished)
            {
              breakables[i].materialFade.OnFinished -= OnBreakableFadeFinished;
              breakables[i].materialFade.OnFinished += OnBreakableFadeFinished;
            }
          }
          else
          {
            breakables[i].breakable.gameObject.SetActive(false);
          }

          // Stepping i back keeps the element that shifts into slot i from being skipped.
          breakables.RemoveAt(i);
          --i;

          if (breakables.Count > 0)
          {
            entityController.mesh = breakables[0].breakable;
          }
          else
          {
            entityController.mesh = originalMesh;
          }
        }
      }
    }
  }

  private void OnBreakableFadeFinished(MaterialFade materialFade)
  {
    // The part is searched in breakableList because it is already gone from the working list. It
    // is put back in place and hidden, and its fade is reset.
    materialFade.OnFinished -= OnBreakableFadeFinished;
    for (int i = 0; i < breakableList.Length; ++i)
    {
      if (breakableList[i].breakable != null && breakableList[i].materialFade == materialFade)
      {
        breakableList[i].breakable.transform.parent = breakableList[i].originalParent;
        breakableList[i].breakable.transform.localPosition = breakableList[i].originalLocalPosition;
        breakableList[i].breakable.transform.localRotation = breakableList[i].originalLocalRotation;
        breakableList[i].breakable.transform.localScale = breakableList[i].originalLocalScale;
        breakableList[i].breakable.GetComponent<Rigidbody>().constraints = breakableList[i].originalConstraints;
        breakableList[i].breakable.gameObject.SetActive(false);
        breakableList[i].materialFade.Reset();
        breakableList[i].materialFade.enabled = false;
        break;
      }
    }
  }

  public void OnDamaged(StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount)
  {
    // The owner's EntityController sets the push direction for the next part that breaks.
    lastDamager = weaponOwner.GetComponent<EntityController>();
  }

  public void Cleanup()
  {
    RestoreBreakablesOriginalState();
    breakables.Clear();
  }

  protected void RestoreBreakablesOriginalState()
  {
    for (int i = 0; i < breakableList.Length; ++i)
    {
      if (breakableList[i].breakable != null)
      {
        // Only detached parts (no parent) that have a recorded parent are moved back.
        if (breakableList[i].breakable.transform.parent == null && breakableList[i].originalParent != null)
        {
          breakableList[i].breakable.transform.parent = breakableList[i].originalParent;
          breakableList[i].breakable.transform.localPosition = breakableList[i].originalLocalPosition;
          breakableList[i].breakable.transform.localRotation = breakableList[i].originalLocalRotation;
          breakableList[i].breakable.transform.localScale = breakableList[i].originalLocalScale;
          breakableList[i].breakable.GetComponent<Rigidbody>().constraints = breakableList[i].originalConstraints;
        }

        if (breakableList[i].materialFade != null)
        {
          breakableList[i].materialFade.Reset();
          breakableList[i].materialFade.enabled = false;
        }

        // Every part is reactivated, including parts hidden after breaking.
        breakableList[i].breakable.SetActive(true);
      }
    }
  }
}
