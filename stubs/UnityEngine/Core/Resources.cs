// Stand-in for UnityEngine.Resources and TextAsset: text assets read from
// "<AppContext.BaseDirectory>/Resources/<path>.<any extension>".
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset()
		{
			m_Bytes = new byte[0];
		}

		internal TextAsset(byte[] bytes)
		{
			m_Bytes = bytes;
		}

		public string text
		{
			get { return new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF'); }
		}

		public byte[] bytes
		{
			get { return (byte[])m_Bytes.Clone(); }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		/// <summary>The TextAsset at that path under Resources (without extension), or null.</summary>
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			// Only text assets load here, and any type a TextAsset cannot be assigned to gives
			// null, unlike Unity, which loads other asset kinds too.
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('/', Path.DirectorySeparatorChar));
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string[] files = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				if (file.EndsWith(".meta", StringComparison.Ordinal)) continue;
				TextAsset asset = new TextAsset(File.ReadAllBytes(file));
				asset.name = Path.GetFileName(path);
				return asset;
			}
			return null;
		}
	}
}
