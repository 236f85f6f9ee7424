// Stand-in for UnityEngine.Time: game time advanced by EngineLoop.Frame, scaled by timeScale; inside FixedUpdate deltaTime is the fixed step.
namespace UnityEngine
{
	public class Time
	{
		internal static double s_time;
		internal static float s_deltaTime;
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

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		public static int frameCount
		{
			get { return s_frameCount; }
		}
	}
}
