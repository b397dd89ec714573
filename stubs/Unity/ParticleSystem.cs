// Stand-in for the Unity engine API (UnityEngine.ParticleSystem, the pre-5.5 API).
namespace UnityEngine
{
	// No particles are simulated; the system's settings keep Unity's defaults.
	public sealed class ParticleSystem : Component
	{
		public float duration
		{
			get { return 5f; }
		}

		public bool loop
		{
			get { return true; }
		}

		public void Play()
		{
		}

		public void Stop()
		{
		}
	}
}
