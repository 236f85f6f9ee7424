// Stand-in for UnityEngine.Debug: each log is one line on standard output.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			write(message);
		}

		public static void LogError(object message)
		{
			write(message);
		}

		public static void LogException(Exception exception)
		{
			write(exception);
		}

		private static void write(object message)
		{
			Console.Out.WriteLine(message == null ? "Null" : message.ToString());
		}
	}
}
