/*
 * Pushes the target's EntityController with a 2D knockback. Its direction comes from a knockback
 * plane or from an origin point. Its size is the buf's float value times a distance falloff. The
 * vector is computed once in AssignStateValues while the initial state is built. DoApply applies
 * it at most once per state, and removal undoes nothing. Settings round-trip through ToJSON and
 * FromJSON, with booleans stored as strings.
 */
using UnityEngine;

public class BufKnockback : BufCustomFloat
{
    public class BufKnockbackState : BufCustomFloatState
    {
        /// <summary>
        /// Set only once the knockback is actually applied. A resisted attempt leaves it false.
        /// </summary>
        public bool wasApplied = false;
        public Vector2 appliedKnockback = Vector2.zero;
        public Vector2 origin = Vector2.zero;
    }

    public bool clearVelocity;
    public bool clearKnockbackBeforeApplying;
    public bool interruptWeapons;

    /// <summary>
    /// These scale the screen axes before normalization, so they change direction but not strength.
    /// When both are zero, no knockback is computed from the origin.
    /// </summary>
    [Range(0, 1)]
    public float horizontalModifier = 1;
    [Range(0, 1)]
    public float verticalModifier = 1;
    public bool useOwnerAsOrigin = true;
    /// <summary>
    /// With both ranges at 1000, any distance up to 1000 gets full force and any farther distance
    /// gets none.
    /// </summary>
    public float fallOffMinRange = 1000;
    public float fallOffMaxRange = 1000;
    public bool invertFallOff = false;

    /// <summary>
    /// When set, the push follows the plane's normal, flipped to the target's side, and falloff
    /// uses the distance from the plane. The origin and the axis modifiers are not used in that
    /// case.
    /// </summary>
    public Transform knockbackPlane;
	public BufKnockback():base() { }

    public override JSONObject ToJSON()
    {
        JSONObject retObj = base.ToJSON();

        retObj.AddField("horizontalModifier", horizontalModifier);
        retObj.AddField("verticalModifier", verticalModifier);
        // bool.ToString writes "True" or "False". FromJSON reads them with bool.TryParse, which
        // ignores case and yields false for unparseable text.
        retObj.AddField("clearVelocity", clearVelocity.ToString());
        retObj.AddField("clearKnockbackBeforeApplying", clearKnockbackBeforeApplying.ToString());
        retObj.AddField("interruptWeapons", interruptWeapons.ToString());
        retObj.AddField("useOwnerAsOrigin", useOwnerAsOrigin.ToString());
        retObj.AddField("fallOffMinRange", fallOffMinRange);
        retObj.AddField("fallOffMaxRange", fallOffMaxRange);
        retObj.AddField("invertFallOff", invertFallOff.ToString());
        return retObj;
    }

    public override void FromJSON(JSONObject bufJSON, bool fetchingStats = false)
    {
        base.FromJSON(bufJSON,fetchingStats);

        for(int i = 0; i < bufJSON.list.Count; i++)
        {
            string jsonKey = bufJSON.keys[i];
            JSONObject jsonVal = bufJSON.list[i];

            if("horizontalModifier" == jsonKey)
            {
                horizontalModifier = jsonVal.n;
            }
            else if("verticalModifier" == jsonKey)
            {
                verticalModifier = jsonVal.n;
            }
            else if("clearVelocity" == jsonKey)
            {
                bool.TryParse(jsonVal.str, out clearVelocity);
            }
            else if("clearKnockbackBeforeApplying" == jsonKey)
            {
                bool.TryParse(jsonVal.str, out clearKnockbackBeforeApplying);
            }
            else if("interruptWeapons" == jsonKey)
            {
                bool.TryParse(jsonVal.str, out interruptWeapons);
            }
            else if("useOwnerAsOrigin" == jsonKey)
            {
                bool.TryParse(jsonVal.str, out useOwnerAsOrigin);
            }
            else if("fallOffMinRange" == jsonKey)
            {
                fallOffMinRange = jsonVal.n;
            }
            else if("fallOffMaxRange" == jsonKey)
            {
                fallOffMaxRange = jsonVal.n;
            }
            else if("invertFallOff" == jsonKey)
            {
                bool.TryParse(jsonVal.str, out invertFallOff);
            }
        }
    }


    /// <summary>
    /// At or below the minimum range the result is 1, or 0 when inverted. At or beyond the maximum
    /// it is 0, or 1 when inverted. Distances in between go to MathUtils.TransposeRange with those
    /// same endpoints.
    /// </summary>
    protected float GetFallOffMultiplier(float distance)
    {
        if (distance <= fallOffMinRange)
        {
            return invertFallOff ? 0 : 1;
        }
        if (distance >= fallOffMaxRange)
        {
            return invertFallOff ? 1 : 0;
        }

        return MathUtils.TransposeRange(distance, fallOffMinRange, fallOffMaxRange, invertFallOff ? 0 : 1, invertFallOff ? 1 : 0);
    }

    public override BufBaseState GetInitialState(StatBase stats, Component activator)
	{
		BufKnockbackState state = new BufKnockbackState();
		AssignStateValues(state, stats, activator);
		return state;
	}

	public override void AssignStateValues(BufCustomFloatState state, StatBase stats, Component activator)
	{
		base.AssignStateValues(state,stats,activator);

		EntityController statCharEntityController = state.statChar == null ? null : state.statChar.GetComponent<EntityController>();
		EntityController entityController = owner == null ? null : owner.GetComponent<EntityController>();
		// Falls back to this buf's own position when owner-based origin is chosen but no owner
		// exists.
		Vector3 origin = transform.position;
		if (useOwnerAsOrigin)
		{
			origin = entityController != null ? entityController.Center : (owner != null ? owner.transform.position : origin);
		}
		else
		{
			origin = state.activator.transform.position;
		}

		// Without an EntityController that has a CameraVolumeController, appliedKnockback stays at
		// zero.
		if (statCharEntityController != null && statCharEntityController.CameraVolumeController != null)
		{
			if (knockbackPlane != null)
			{
				float dist = MathUtils.SignedDistancePlanePoint(knockbackPlane.transform.forward, knockbackPlane.transform.position, statCharEntityController.Center);
				Vector3 dir = knockbackPlane.transform.forward;
				// A negative signed distance puts the target behind the plane, so the normal is
				// reversed to push it away from the plane.
				if (dist < 0)
				{
					dir *= -1;
				}
                Vector2 knockbackForce = statCharEntityController.CameraVolumeController.GetScreenMoveDir(dir);
                // Unlike the origin branch, this vector is not normalized first, so its length
                // depends on what GetScreenMoveDir returns.
                knockbackForce *= state.value * GetFallOffMultiplier(Mathf.Abs(dist));
                (state as BufKnockbackState).appliedKnockback = knockbackForce;
			}
			else if (owner != null)
			{
				// This branch needs an owner even when the activator supplies the origin.
				if (horizontalModifier > 0 || verticalModifier > 0)
				{
					Vector3 dir = statCharEntityController.Center - origin;
					float dist = dir.magnitude;
					dir /= dist;
                    Vector2 knockbackForce = statCharEntityController.CameraVolumeController.GetScreenMoveDir(dir);
					knockbackForce.x = knockbackForce.x * horizontalModifier;
					knockbackForce.y = knockbackForce.y* verticalModifier;

					// Example: screen direction (0.6, 0.8) with horizontalModifier 1 and
					// verticalModifier 0.5 becomes (0.6, 0.4), then about (0.83, 0.55) after
					// normalizing, before it is scaled by value and falloff.
					knockbackForce = knockbackForce.normalized;

					knockbackForce *= state.value * GetFallOffMultiplier(dist);
                    (state as BufKnockbackState).appliedKnockback = knockbackForce;
				}
			}
		}
		
		
	}
	
	public override void DoApply(BufCustomFloatState baseState,float change)
	{
        BufKnockbackState state = baseState as BufKnockbackState;

        if (!state.wasApplied && state.statChar != null)
		{
			EntityController entController = state.statChar.GetComponent<EntityController>();
			
			if (entController != null)
			{
				if (interruptWeapons)
				{
					WeaponBase[] allEntityWeapons = entController.GetComponentsInChildren<WeaponBase>();
					foreach(WeaponBase weapon in allEntityWeapons)
					{
						weapon.Interrupt(false);
					}
				}
                // A StatCharacterJaltaria with knockbackResist of 1 or more takes no knockback,
                // though its weapons are still interrupted first. wasApplied stays false, so a
                // later DoApply tries again.
                if (!(state.statChar is StatCharacterJaltaria) || (state.statChar as StatCharacterJaltaria).knockbackResist.FloatValue < 1.0f)
                {
                    // Existing knockback is cleared before the new push, and velocity is cleared
                    // after it.
                    if (clearKnockbackBeforeApplying)
                    {
                        entController.ClearKnockback();
                    }

                    state.wasApplied = true;
                    entController.ApplyKnockback(state.appliedKnockback);

                    if (clearVelocity)
                    {
                        entController.ClearVelocity(true);
                    }
                }
			}
		}
	}

    public override void DoRemove(BufCustomFloatState baseState,float percent,bool final)
	{
		// Knockback is not undone on removal
	}

	/// <summary>
	/// Editor-only display of the knockback plane's extent and its forward normal.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		if (knockbackPlane != null)
		{
			Gizmos.color = Color.yellow;
			Gizmos.matrix = Matrix4x4.TRS(knockbackPlane.position,knockbackPlane.rotation,Vector3.one);
			Gizmos.DrawWireCube(Vector3.zero, new Vector3(2 * knockbackPlane.lossyScale.x, 2 * knockbackPlane.lossyScale.y, 0.05f));
			Gizmos.DrawRay(Vector3.zero, Vector3.forward);
		}
	}
}
