// Stand-in for the Unity engine API (UnityEngine.AudioSource).
namespace UnityEngine
{
	// No sound is made. Clips have no length, so a played clip is over at once unless it loops;
	// a looping one plays until stopped or paused.
	public sealed class AudioSource : Behaviour
	{
		private AudioClip m_Clip;
		private float m_Volume = 1f;
		private float m_Pitch = 1f;
		private bool m_Loop;
		private float m_MinDistance = 1f;
		private float m_MaxDistance = 500f;
		private float m_SpatialBlend;
		private bool m_Playing;
		private bool m_Paused;

		public AudioClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = Mathf.Clamp01(value); }
		}

		public float pitch
		{
			get { return m_Pitch; }
			set { m_Pitch = value; }
		}

		public bool loop
		{
			get { return m_Loop; }
			set { m_Loop = value; }
		}

		public float minDistance
		{
			get { return m_MinDistance; }
			set { m_MinDistance = value; }
		}

		public float maxDistance
		{
			get { return m_MaxDistance; }
			set { m_MaxDistance = value; }
		}

		public float spatialBlend
		{
			get { return m_SpatialBlend; }
			set { m_SpatialBlend = value; }
		}

		public bool isPlaying
		{
			get { return m_Playing && m_Loop && m_Clip != null && isActiveAndEnabled; }
		}

		public void Play()
		{
			m_Playing = true;
			m_Paused = false;
		}

		public void PlayOneShot(AudioClip clip)
		{
		}

		public void Pause()
		{
			m_Paused = m_Paused || m_Playing;
			m_Playing = false;
		}

		public void UnPause()
		{
			m_Playing = m_Playing || m_Paused;
			m_Paused = false;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
		}
	}
}
