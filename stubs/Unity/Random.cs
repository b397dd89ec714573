// Stand-in for the Unity engine API (UnityEngine.Random).
namespace UnityEngine
{
	public sealed class Random
	{
		private static readonly System.Random generator = new System.Random();

		// Inclusive of both ends.
		public static float Range(float min, float max)
		{
			return min + (max - min) * Next01();
		}

		// Inclusive of min, exclusive of max; min when the range is empty.
		public static int Range(int min, int max)
		{
			if (max > min)
			{
				lock (generator)
					return min + (int)(generator.NextDouble() * ((long)max - min));
			}
			if (max < min)
			{
				lock (generator)
					return min - (int)(generator.NextDouble() * ((long)min - max));
			}
			return min;
		}

		public static float value { get { return Next01(); } }

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f)
						return v;
				}
			}
		}

		private static float Next01()
		{
			lock (generator)
			{
				// Inclusive of 1.
				return (float)(generator.Next(0, 16777217) / 16777216.0);
			}
		}
	}
}
