// Stand-in for UnityEngine.Random (headless engine): seedable, deterministic from a fixed seed.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random sRandom = new System.Random(0);

		public static void InitState(int seed) { sRandom = new System.Random(seed); }
		/// <summary>Integer in [min, max) (min when max &lt;= min).</summary>
		public static int Range(int min, int max) { return max <= min ? min : sRandom.Next(min, max); }
		/// <summary>Float in [min, max].</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static float value { get { return (float)sRandom.NextDouble(); } }
	}
}
