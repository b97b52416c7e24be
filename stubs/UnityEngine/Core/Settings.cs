// Stand-in for UnityEngine.QualitySettings and LayerMask: a quality level and the layer names kept as data.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class QualitySettings
	{
		static int s_Level = 2;

		public static int GetQualityLevel()
		{
			return s_Level;
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			s_Level = index;
		}
	}

	public struct LayerMask
	{
		// Unity's built-in layers; a project's own layer names take the free user layers (8..31) as they are first asked for.
		static readonly List<string> s_Names = new List<string>
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", ""
		};

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			int index = s_Names.IndexOf(layerName);
			if (index >= 0) return index;
			if (s_Names.Count >= 32) return -1;
			s_Names.Add(layerName);
			return s_Names.Count - 1;
		}
	}
}
