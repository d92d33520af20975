/*
 * Install replaces ProfilerRef.profiler with a Sampler whose Begin and End open and close engine
 * profiler samples, so the calls must pair, each End closing the latest Begin.
 */
using UnityEngine.Profiling;

namespace Quavarel
{
    /// <summary>
    /// Points ProfilerRef at the engine's profiler samples.
    /// </summary>
    public static class UnityProfiler
    {
        public static void Install()
        {
            ProfilerRef.profiler = new Sampler();
        }

        private class Sampler : IProfiler
        {
            public void Begin(string name)
            {
                Profiler.BeginSample(name);
            }

            public void End()
            {
                Profiler.EndSample();
            }
        }
    }
}
