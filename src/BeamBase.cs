/*
 * Drives a beam fired by a WeaponBeam. The beam sits at the weapon's fire point and sphere-casts
 * along the aim up to the weapon's range. It damages the first StatCharacter hit and draws a line
 * renderer to the hit, with optional line, start and impact effects and texture scrolling. Init,
 * run from Start, creates the line renderer. Fire stores the weapon, direction, range and damage
 * modifier, then makes one damaging update. LateUpdate repeats non-damaging updates while the
 * weapon is busy firing. StopFire hides the beam and releases its effects. Direction and range are
 * only set by Fire, so LateUpdate keeps the aim from the last Fire.
 */
using UnityEngine;

public class BeamBase : MonoBehaviour {
    /// <summary>
    /// Keeps Init to one run when it is called both directly and from Start.
    /// </summary>
    protected bool initialized;

    // The weapon that is merely firing this beam.
    protected WeaponBeam weapon;
    
    /// <summary>
    /// All layers by default; the owner's layers are removed when each cast is made.
    /// </summary>
    public LayerMask collisionLayerMask = ~0;
    public float sphereCastRadius = 0.25f;    

    public LineRenderer beamPrefab;
    protected LineRenderer beam;
    public Xft.XffectComponent beamLineEffectPrefab;
    protected Xft.XffectComponent beamLineEffect;

    public VfxManager startEffectPrefab;
    protected VfxManager startEffect;
    public VfxManager impactEffectPrefab;
    protected VfxManager impactEffect;

    /// <summary>
    /// World units covered by one texture repeat along the beam.
    /// </summary>
    public float beamTilingDistance = 1f;
    public float beamTilingSpeed = 2.0f;
    /// <summary>
    /// Scrolling in UpdateFx only runs when both parameter names are non-empty.
    /// </summary>
    public string beamTexureScaleParam = string.Empty;
    public string beamTilingSpeedParam = string.Empty;
    protected Vector3 beamDir;
    protected float maxRange;

    /// <summary>
    /// At zero or below, the base UpdateBeam deals no damage.
    /// </summary>
    protected float damageMod;

    public bool IsActive { get; protected set; }
    
	// Use this for initialization
	protected virtual void Start () {
        Init();
	}

    public virtual void Init () {
        if (!initialized) {
            initialized = true;

            if (beamPrefab != null) {
                beam = Instantiate(beamPrefab) as LineRenderer;
                beam.transform.parent = this.transform;
                if(beamLineEffectPrefab != null) {
                    beamLineEffect = Instantiate(beamLineEffectPrefab) as Xft.XffectComponent;
                    beamLineEffect.transform.parent = transform;
                    // The line effect starts hidden, and the first UpdateFx turns it on.
                    beamLineEffect.gameObject.SetActive(false);
                }

                // Before the first Fire, weapon is null, so this returns at once.
                UpdateBeam();
            }            
        }
	}

    public virtual void Fire(WeaponBeam weapon, float _damageMod) {
        this.weapon = weapon;

        beamDir = weapon.AimVector;
        maxRange = weapon.Range;
        transform.position = weapon.FireStartLoc;

        damageMod = _damageMod;

        // Without a beamPrefab there is no line renderer, and Fire then makes no cast and deals no
        // damage.
        if (beam != null) {
            beam.gameObject.SetActive(true);
            UpdateBeam();
        }        
    }

    protected void LateUpdate() {
        // This runs after the frame's Update calls, so the fire point has already moved. Passing
        // false means damage is dealt only by Fire.
        if (weapon != null && weapon.IsBusyFiring) {
            transform.position = weapon.FireStartLoc;
            UpdateBeam(false);
        }
    }

    protected virtual void UpdateBeam(bool doDamage = true) {
        // Shouldn't happen but just in case we pop something in the Unity editor manually.
        if (weapon == null) {
            return;
        }

        RaycastHit hit;
        // With no hit, the beam reaches the full range.
        Vector3 beamEnd = transform.position + (beamDir * maxRange);
        int combinedLayers = ((int)collisionLayerMask) & (~weapon.EntityOwner.LayerMask);

        // Layer mask isn't working for some reason with this method (7/22/2015).
        if (Physics.SphereCast(transform.position, sphereCastRadius, beamDir, out hit, maxRange, combinedLayers)) {
            // hit.distance is how far the sphere centre travelled; adding the radius reaches its
            // leading edge. For example, a hit at 3 with radius 0.25 ends the beam at 3.25 along
            // beamDir.
            beamEnd = transform.position + (beamDir * (hit.distance + sphereCastRadius));
            StatCharacter character = hit.collider.GetComponentInParent<StatCharacter>();
            // Only the first collider hit is damaged, and only when the stored modifier is
            // positive.
            if (doDamage && character != null && damageMod > 0) {
                weapon.NotifyShot(0);
                weapon.DoWeaponHit(character, damageMod, null);
            }
        }

        UpdateFx(transform.position, beamEnd);
    }

    protected void UpdateFx(Vector3 startPoint, Vector3 endPoint) {
        // Both callers pass transform.position as startPoint, so the first point matches
        // startPoint.
        beam.SetPosition(0, transform.position);
        beam.SetPosition(1, endPoint);

        // Update the secondary effect if it exists.
        if (beamLineEffect != null && !beamLineEffect.gameObject.activeSelf) {
            // The emitter line is set only on the update that activates the effect, so later
            // updates do not move it.
            beamLineEffect.gameObject.SetActive(true);
            beamLineEffect.Active();
            beamLineEffect.SetEmitterLine(transform.position, endPoint);
        }

        // Spawn this weapons effects in the weapon pool, and then set them to it's position.            
        if(startEffectPrefab != null && startEffect == null)
        {
            // Each effect is spawned once per firing; StopFire clears the reference so the next
            // firing spawns a fresh one.
            Transform fxT = WeaponBase.FxPool.Spawn(startEffectPrefab.transform, startPoint, default(Quaternion));
            startEffect = fxT.GetComponent<VfxManager>();

            startEffect.StartFx(0, transform, WeaponBase.FxPool);
        }
        if(impactEffectPrefab != null && impactEffect == null)
        {
            Transform fxT = WeaponBase.FxPool.Spawn(impactEffectPrefab.transform, endPoint, default(Quaternion));
            impactEffect = fxT.GetComponent<VfxManager>();            

            impactEffect.StartFx(0, transform, WeaponBase.FxPool);
        }

        if (startEffect != null)
        {
            startEffect.transform.position = startPoint;
            // The start effect faces along the beam and the impact effect faces back toward the
            // start.
            startEffect.transform.rotation = Quaternion.LookRotation((endPoint - startPoint).normalized);
        }

        if (impactEffect != null)
        {
            impactEffect.transform.position = endPoint;
            impactEffect.transform.rotation = Quaternion.LookRotation((startPoint - endPoint).normalized);
        }

        // Scroll the texture        
        if (beamTilingSpeedParam.Length > 0 && beamTexureScaleParam.Length > 0)
        {
            float dist = Vector3.Distance(startPoint, endPoint);
            
            foreach (Material mat in beam.materials)
            {
                Vector2 currentTextureScale = mat.GetTextureScale(beamTexureScaleParam);
                // The horizontal tiling is set to beam length over tiling distance, so 10 units at
                // tiling 1 gives 10 repeats; the vertical scale is kept.
                Vector2 newTextureScale = new Vector2(dist / beamTilingDistance, currentTextureScale.y);
                mat.SetTextureScale(beamTexureScaleParam, newTextureScale);
                // Speed is divided by length so scrolling looks even on any length, and the 0.01
                // floor avoids dividing by zero; speed 2 over 10 units gives 0.2.
                mat.SetFloat(beamTilingSpeedParam, beamTilingSpeed / Mathf.Max(dist, 0.01f));
            }
        }

    }

    /// <summary>
    /// Hides the beam and releases its effects but keeps the weapon reference.
    /// </summary>
    public void StopFire() {
        if (beam != null) {
            beam.gameObject.SetActive(false);
        }
        if (beamLineEffect != null) {
            beamLineEffect.StopEmit();
            beamLineEffect.gameObject.SetActive(false);
        }
        if (startEffect != null) {
            startEffect.StopAllFx();
            startEffect = null;
        }
        if (impactEffect != null) {
            impactEffect.StopAllFx();
            impactEffect = null;
        }
    }

}
