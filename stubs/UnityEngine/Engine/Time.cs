// Stand-in for UnityEngine (Unity engine, run headless): Time, advanced by the engine loop's frame step (game time only, so runs repeat).
namespace UnityEngine
{
	public static class Time
	{
		static float s_TimeScale = 1f;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get; private set; }
		/// <summary>
		/// No smoothing here: it equals deltaTime, while Unity smooths it over recent frames.
		/// </summary>
		public static float smoothDeltaTime => deltaTime;
		public static int frameCount { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime => time;
		/// <summary>
		/// Advance never caps deltaTime at this value, unlike Unity.
		/// </summary>
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float timeScale { get => s_TimeScale; set => s_TimeScale = value < 0 ? 0 : value; }

		internal static void Advance(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			deltaTime = step * s_TimeScale;
			unscaledTime += step;
			realtimeSinceStartup += step;
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
		}

		internal static void LevelLoaded() { timeSinceLevelLoad = 0; }

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = timeSinceLevelLoad = 0;
			frameCount = 0;
			s_TimeScale = 1f;
		}
	}
}
