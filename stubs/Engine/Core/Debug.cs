// Stand-in for UnityEngine.Debug (headless: the log goes to standard error; see README).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Console.Error.WriteLine(message);
		/// <summary>
		/// Written the same as Log, whereas Unity marks it an error.
		/// </summary>
		public static void LogError(object message) => Console.Error.WriteLine(message);
		public static void LogErrorFormat(string format, params object[] args) => Console.Error.WriteLine(format, args);
		public static void LogException(Exception exception) => Console.Error.WriteLine(exception);

		public static void Assert(bool condition, object message)
		{
			if (!condition)
				Console.Error.WriteLine("Assertion failed: " + message);
		}
	}
}
