// Stand-in for UnityEngine.SystemInfo, Screen, SleepTimeout, Input and KeyCode: a plain device with no player at the keys (headless).
namespace UnityEngine
{
	public static class SystemInfo
	{
		public static int systemMemorySize
		{
			get { return 4096; }
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static int width
		{
			get { return 1920; }
		}

		public static int height
		{
			get { return 1080; }
		}

		public static Rect safeArea
		{
			get { return new Rect(0f, 0f, width, height); }
		}
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	public static class Input
	{
		public static bool multiTouchEnabled { get; set; } = true;

		public static Vector3 mousePosition
		{
			get { return Vector3.zero; }
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}
	}
}
