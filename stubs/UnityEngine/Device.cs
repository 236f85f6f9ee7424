// Stand-in for UnityEngine.SystemInfo, Screen, SleepTimeout, Input and KeyCode: a plain device; a key is down only when the start or a test presses it.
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

		// Keys pressed since the last frame; the frame's Updates see them down, then they are released.
		internal static readonly System.Collections.Generic.HashSet<KeyCode> s_down = new System.Collections.Generic.HashSet<KeyCode>();

		// A key pressed once (Android's Back is Escape): `call Input.press Escape`.
		public static void press(KeyCode key)
		{
			s_down.Add(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_down.Contains(key);
		}
	}
}
