// Stand-in for UnityEngine.Time: game time advanced by EngineLoop.Frame, scaled by timeScale; inside FixedUpdate deltaTime is the fixed step.
namespace UnityEngine
{
	public class Time
	{
		internal static double s_time;
		internal static double s_unscaledTime;
		internal static float s_deltaTime;
		internal static float s_unscaledDeltaTime;
		internal static float s_timeScale = 1f;
		internal static float s_fixedDeltaTime = 0.02f;
		internal static int s_frameCount;

		public static float time
		{
			get { return (float)s_time; }
		}

		public static float deltaTime
		{
			get { return s_deltaTime; }
		}

		public static float unscaledTime
		{
			get { return (float)s_unscaledTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_unscaledDeltaTime; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)s_unscaledTime; }
		}

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		public static float fixedDeltaTime
		{
			get { return s_fixedDeltaTime; }
			set { s_fixedDeltaTime = value; }
		}

		public static int frameCount
		{
			get { return s_frameCount; }
		}
	}
}
