using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Animation))]
[ExecuteInEditMode]
public class AnimationTimeHelper : MonoBehaviour
{
	// Forces the animation back to a particular normalized time on start.
	
	public float normalizedTime = 0f;
	
	void Start()
	{
		// Only the default clip's time is set. Because of ExecuteInEditMode this also runs in the
		// editor.
		GetComponent<Animation>()[GetComponent<Animation>().clip.name].normalizedTime = normalizedTime;
	}
}
