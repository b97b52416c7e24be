using System.Collections.Generic;
using UnityEngine;

namespace RensaVel.Localization
{
	/// <summary>
	/// The game's texts by key. Keys are written in braces ("{READY}"); the texts come from the
	/// strings file of the current language, Resources/Strings_&lt;lang&gt;, one "KEY=text" a line
	/// (\n in a text is a line break, lines starting with # are notes). Format arguments, when
	/// given, are filled in with string.Format. A key the file lacks comes back as the key itself.
	/// </summary>
	public static class LocUtil
	{
		private const string STRINGS_RESOURCE = "Strings_";

		private static Dictionary<string, string> s_Strings;

		public static string Localize(string key, params object[] args)
		{
			if (key == null)
			{
				return null;
			}

			string text;
			if (!getStrings().TryGetValue(stripBraces(key), out text))
			{
				return key;
			}

			if (args != null && args.Length > 0)
			{
				text = string.Format(text, args);
			}
			return text;
		}

		private static string stripBraces(string key)
		{
			if (key.Length >= 2 && key[0] == '{' && key[key.Length - 1] == '}')
			{
				return key.Substring(1, key.Length - 2);
			}
			return key;
		}

		/// <summary>
		/// Loads the strings of the current language (it does not change) the first time they are
		/// asked for.
		/// </summary>
		private static Dictionary<string, string> getStrings()
		{
			if (s_Strings != null)
			{
				return s_Strings;
			}

			string language = LanguageController.GetInstance().GetCurrentLanguage();
			s_Strings = new Dictionary<string, string>();

			TextAsset asset = Resources.Load(STRINGS_RESOURCE + language) as TextAsset;
			if (asset == null)
			{
				Debug.LogWarning("LocUtil: no strings for language " + language);
				return s_Strings;
			}

			foreach (string rawLine in asset.text.Split('\n'))
			{
				string line = rawLine.TrimEnd('\r');
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
				{
					continue;
				}
				int split = line.IndexOf('=');
				if (split <= 0)
				{
					continue;
				}
				string key = line.Substring(0, split).Trim();
				string text = line.Substring(split + 1).Trim().Replace("\\n", "\n");
				s_Strings[key] = text;
			}
			return s_Strings;
		}
	}
}
