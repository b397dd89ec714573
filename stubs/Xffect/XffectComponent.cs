// Plain stand-in for the Xffect effect component: draws and emits nothing, keeps its playing state.
using UnityEngine;

namespace Xft
{
	/// <summary>
	/// Active starts the effect; it plays until StopEmit or, when LifeTime is positive, until
	/// LifeTime seconds have passed. A LifeTime of zero or less plays until stopped.
	/// </summary>
	public class XffectComponent : MonoBehaviour
	{
		public float LifeTime = -1f;
		public Camera MyCamera;

		private bool playing;
		private float startTime;

		public bool IsPlaying
		{
			get { return playing && (LifeTime <= 0f || Time.time - startTime < LifeTime); }
		}

		public void Active()
		{
			playing = true;
			startTime = Time.time;
		}

		public void StopEmit()
		{
			playing = false;
		}

		/// <summary>Beam effects are drawn between these points; nothing is drawn here.</summary>
		public void SetEmitterLine(Vector3 start, Vector3 end)
		{
		}
	}
}
