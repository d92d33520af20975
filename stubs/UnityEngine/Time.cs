// Stand-in for UnityEngine.Time (headless engine): simulated by the frame loop, not the wall clock.
namespace UnityEngine
{
	public static class Time
	{
		internal static float sTime, sDelta, sUnscaledTime, sUnscaledDelta, sRealtime, sFixedTime, sLevelLoadTime;
		internal static bool sInFixed;
		internal static int sFrame;

		public static float time { get { return sInFixed ? sFixedTime : sTime; } }
		public static float deltaTime { get { return sInFixed ? fixedDeltaTime : sDelta; } }
		public static float unscaledDeltaTime { get { return sUnscaledDelta; } }
		public static float realtimeSinceStartup { get { return sRealtime; } }
		public static float timeSinceLevelLoad { get { return sTime - sLevelLoadTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get { return sFrame; } }

		internal static void Reset()
		{
			sTime = sDelta = sUnscaledTime = sUnscaledDelta = sRealtime = sFixedTime = sLevelLoadTime = 0f;
			sInFixed = false; sFrame = 0; fixedDeltaTime = 0.02f; timeScale = 1f;
		}
		internal static void Advance(float dt)
		{
			sFrame++;
			sUnscaledDelta = dt;
			sUnscaledTime += dt;
			sRealtime += dt;
			// No cap is applied here, unlike Unity, which limits deltaTime to
			// Time.maximumDeltaTime (a third of a second by default).
			sDelta = dt * timeScale;
			sTime += sDelta;
		}
	}
}
