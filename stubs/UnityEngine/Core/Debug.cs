// Stand-in for UnityEngine.Debug: one line per message on standard output.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static readonly object s_Lock = new object();

		/// <summary>A release (not development) build.</summary>
		public static bool isDebugBuild
		{
			// Always false here, unlike Unity, where it is true in the editor and in development
			// builds.
			get { return false; }
		}

		static void Write(string prefix, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (s_Lock)
			{
				Console.Out.WriteLine(prefix + text);
				Console.Out.Flush();
			}
		}

		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogWarning(object message) { Write("[Warning] ", message); }
		public static void LogWarning(object message, Object context) { Write("[Warning] ", message); }
		public static void LogError(object message) { Write("[Error] ", message); }
		public static void LogError(object message, Object context) { Write("[Error] ", message); }

		/// <summary>The exception and its stack, on one line.</summary>
		public static void LogException(Exception exception)
		{
			Write("[Error] ", exception.ToString().Replace(Environment.NewLine, " | ").Replace("\n", " | "));
		}

		public static void LogException(Exception exception, Object context)
		{
			LogException(exception);
		}
	}
}
