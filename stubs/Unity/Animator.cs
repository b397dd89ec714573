// Stand-in for the Unity engine API (UnityEngine.Animator).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	// Nothing is animated and the parameters drive nothing, so they are not kept. The state last
	// played on a layer is reported as current, and as already played through (the clips have no length).
	public class Animator : Behaviour
	{
		private const string baseLayerName = "Base Layer";

		private readonly Dictionary<int, int> m_StateHashes = new Dictionary<int, int>();
		private readonly Dictionary<int, string> m_StateNames = new Dictionary<int, string>();
		private RuntimeAnimatorController m_Controller;
		private float m_Speed = 1f;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; }
		}

		public float speed
		{
			get { return m_Speed; }
			set { m_Speed = value; }
		}

		public void Play(string stateName)
		{
			Play(stateName, 0, 0f);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			if (stateName == null)
				return;
			if (layer < 0)
				layer = 0;
			string fullPath = stateName.IndexOf('.') >= 0 ? stateName : baseLayerName + "." + stateName;
			m_StateHashes[layer] = StringToHash(fullPath);
			int dot = stateName.LastIndexOf('.');
			m_StateNames[layer] = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
		}

		public void Play(int stateNameHash)
		{
			m_StateHashes[0] = stateNameHash;
			m_StateNames[0] = "";
		}

		public void CrossFade(string stateName, float transitionDuration)
		{
			Play(stateName, 0, 0f);
		}

		// The old API's Stop: leaves the animator where it is.
		public void Stop()
		{
		}

		public void SetBool(string name, bool value) { }
		public void SetBool(int id, bool value) { }
		public void SetFloat(string name, float value) { }
		public void SetFloat(int id, float value) { }
		public void SetInteger(string name, int value) { }
		public void SetTrigger(string name) { }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			int hash;
			if (!m_StateHashes.TryGetValue(layerIndex, out hash))
				return new AnimatorStateInfo();
			return new AnimatorStateInfo(hash, 0f, 1f);
		}

		// One clip, named after the state last played on the layer; none before any was played.
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			string stateName;
			if (!m_StateNames.TryGetValue(layerIndex, out stateName))
				return new AnimatorClipInfo[0];
			AnimationClip clip = new AnimationClip();
			clip.name = stateName;
			return new AnimatorClipInfo[] { new AnimatorClipInfo(clip) };
		}

		// CRC-32 of the UTF-8 name, as Unity hashes state and parameter names.
		public static int StringToHash(string name)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(name ?? "");
			uint crc = 0xFFFFFFFFu;
			for (int i = 0; i < bytes.Length; i++)
			{
				crc ^= bytes[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}
	}
}
