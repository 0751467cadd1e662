// Stand-in for the Unity engine: global random number generator.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Rng = new System.Random();
		static int s_Seed;

		public static int seed
		{
			get { return s_Seed; }
			set { InitState(value); }
		}

		public static void InitState(int seed) { s_Seed = seed; s_Rng = new System.Random(seed); }

		// inclusive 0..1
		public static float value => (float)(s_Rng.Next(0, 16777217) / 16777216.0);

		// float range is inclusive of both ends
		public static float Range(float min, float max) => min + (max - min) * value;

		// int range excludes max; with min > max the result lies in (max, min]
		public static int Range(int min, int max)
		{
			if (max > min) return min + s_Rng.Next(max - min);
			if (max < min) return min - s_Rng.Next(min - max);
			return min;
		}
	}
}
