// Plain stand-in for the Xffect effect layer: holds its emission settings only.
using UnityEngine;

namespace Xft
{
	public class EffectLayer : MonoBehaviour
	{
		/// <summary>-1 emits for ever.</summary>
		public float EmitDuration;
		public bool IsBurstEmit;
	}
}
