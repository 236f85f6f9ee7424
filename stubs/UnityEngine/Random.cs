// Stand-in for UnityEngine.Random: unseeded; Range(int,int) excludes max (Range(n,n) is n), Range(float,float) and value include both ends.
namespace UnityEngine
{
	public static class Random
	{
		private static readonly System.Random s_random = new System.Random();
		private const int Steps = 1 << 24;

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive)
			{
				return minInclusive;
			}
			if (minInclusive < maxExclusive)
			{
				return s_random.Next(minInclusive, maxExclusive);
			}
			return s_random.Next(maxExclusive + 1, minInclusive + 1);
		}

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * value;
		}

		public static float value
		{
			get { return s_random.Next(Steps + 1) / (float)Steps; }
		}
	}
}
