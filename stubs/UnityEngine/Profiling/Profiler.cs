// Stand-in for UnityEngine.Profiling.Profiler (headless engine): nothing is sampled; unmatched EndSample calls are reported as Unity does.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		static int sDepth;
		public static void BeginSample(string name) { sDepth++; }
		public static void EndSample()
		{
			if (sDepth == 0) Debug.LogError("Non matching Profiler.EndSample (BeginSample and EndSample count must match)");
			else sDepth--;
		}
	}
}
