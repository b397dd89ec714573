// Stand-in for the Unity engine API (UnityEngine.LayerMask).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		// Layer names: Unity's built-in ones, others get the next free user layer (8..31) on first use.
		private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
		{
			{ "Default", 0 },
			{ "TransparentFX", 1 },
			{ "Ignore Raycast", 2 },
			{ "Water", 4 },
			{ "UI", 5 }
		};
		private static int nextUserLayer = 8;

		private int m_Mask;

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.m_Mask = intVal;
			return mask;
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			lock (layers)
			{
				int layer;
				if (layers.TryGetValue(layerName, out layer))
					return layer;
				if (nextUserLayer > 31)
					return -1;
				layer = nextUserLayer++;
				layers[layerName] = layer;
				return layer;
			}
		}
	}
}
