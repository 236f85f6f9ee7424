// Stand-in for UnityEngine.Application: data folders (settable by the start), a stable unityVersion, network on (settable), Quit ends the start's loop, OpenURL prints a line.
using System;
using System.IO;

namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Application
	{
		private static string s_persistentDataPath;
		private static string s_streamingAssetsPath;

		// Writable and created on demand, with no trailing separator.
		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
				{
					persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".security", "data");
				}
				return s_persistentDataPath;
			}
			set
			{
				s_persistentDataPath = Path.GetFullPath(value).TrimEnd(Path.DirectorySeparatorChar);
				Directory.CreateDirectory(s_persistentDataPath);
			}
		}

		public static string streamingAssetsPath
		{
			get
			{
				if (s_streamingAssetsPath == null)
				{
					s_streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
				}
				return s_streamingAssetsPath;
			}
			set { s_streamingAssetsPath = Path.GetFullPath(value).TrimEnd(Path.DirectorySeparatorChar); }
		}

		public static string unityVersion
		{
			get { return "2019.4.40f1"; }
		}

		// The app's own version; the game reads it as a number with the dots removed (100).
		public static string version
		{
			get { return "1.0.0"; }
		}

		public static int targetFrameRate { get; set; } = -1;

		// On; a test (or `call Application.set_internetReachability NotReachable`) may take the device offline.
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static void Quit()
		{
			EngineLoop.s_quitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Console.Out.WriteLine("Application.OpenURL: " + url);
		}
	}
}
