/*
 * Builds each log line in one private Format and hands it to Unity's Debug log: LogDebug and
 * LogInfo both go to Debug.Log, LogWarning to Debug.LogWarning and LogFatal to Debug.LogError.
 */
using System;
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// The framework's log: each line names its tags and its context (an object, a type or a
	/// name) and goes out through the engine's Debug log.
	/// </summary>
	public static class Logger
	{
		/// <summary>
		/// Tags are bits, so callers can combine them, such as CORE | INIT.
		/// </summary>
		[Flags]
		public enum TagFlags
		{
			NO_TAG = 0,
			CORE = 1 << 0,
			INIT = 1 << 1
		}

		public static void LogDebug(object context, string message, TagFlags tags = TagFlags.NO_TAG)
		{
			Debug.Log(Format(context, message, tags));
		}

		public static void LogInfo(object context, string message, TagFlags tags = TagFlags.NO_TAG)
		{
			Debug.Log(Format(context, message, tags));
		}

		public static void LogWarning(object context, string message, TagFlags tags = TagFlags.NO_TAG)
		{
			Debug.LogWarning(Format(context, message, tags));
		}

		public static void LogFatal(object context, string message, TagFlags tags = TagFlags.NO_TAG)
		{
			Debug.LogError(Format(context, message, tags));
		}

		private static string Format(object context, string message, TagFlags tags)
		{
			string contextName;
			// A Type logs under its own name and a string as given; any other object logs under
			// its runtime type's name.
			if (context == null)
			{
				contextName = "-";
			}
			else if (context is Type)
			{
				contextName = ((Type)context).Name;
			}
			else if (context is string)
			{
				contextName = (string)context;
			}
			else
			{
				contextName = context.GetType().Name;
			}

			string tagText = string.Empty;
			if (tags != TagFlags.NO_TAG)
			{
				// Combined flags print as "CORE, INIT", which becomes "[CORE|INIT] "; NO_TAG adds
				// nothing.
				tagText = "[" + tags.ToString().Replace(", ", "|") + "] ";
			}
			return tagText + contextName + ": " + message;
		}
	}
}
