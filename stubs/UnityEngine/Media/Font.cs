// Stand-in for UnityEngine.Font (Unity 4 dynamic fonts) and CharacterInfo: fixed glyph metrics, glyphs laid out in a texture grid.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct CharacterInfo
	{
		public int index;
		public Rect uv;
		public Rect vert;
		public float width;
		public int size;
		public FontStyle style;
		public bool flipped;
	}

	/// <summary>
	/// Every glyph is 0.6 * size wide and size high, with an advance of its width. Requested glyphs get a cell in
	/// the font texture; when the texture is full it doubles, the glyphs are laid out again and textureRebuildCallback runs.
	/// </summary>
	public sealed class Font : Object
	{
		public delegate void FontTextureRebuildCallback();

		/// <summary>The size used when a call passes 0 (the imported size of the font).</summary>
		const int DefaultSize = 16;
		const int StartTextureSize = 256;

		readonly List<CharacterInfo> m_Glyphs = new List<CharacterInfo>();
		readonly Dictionary<long, int> m_GlyphIndex = new Dictionary<long, int>();
		Texture2D m_Texture;

		public Font(string name)
		{
			this.name = name;
			m_Texture = new Texture2D(StartTextureSize, StartTextureSize, TextureFormat.ARGB32, false);
			m_Texture.name = "Font Texture";
			material = new Material(Shader.Find("GUI/Text Shader"));
			material.mainTexture = m_Texture;
		}

		public Material material { get; set; }

		public FontTextureRebuildCallback textureRebuildCallback { get; set; }

		public void RequestCharactersInTexture(string characters)
		{
			RequestCharactersInTexture(characters, 0, FontStyle.Normal);
		}

		public void RequestCharactersInTexture(string characters, int size, FontStyle style)
		{
			if (characters == null) return;
			if (size <= 0) size = DefaultSize;
			bool added = false;
			foreach (char ch in characters)
			{
				long key = Key(ch, size, style);
				if (m_GlyphIndex.ContainsKey(key)) continue;
				CharacterInfo info = new CharacterInfo();
				info.index = ch;
				info.size = size;
				info.style = style;
				info.width = 0.6f * size;
				info.vert = new Rect(0f, 0f, 0.6f * size, -size);
				m_GlyphIndex[key] = m_Glyphs.Count;
				m_Glyphs.Add(info);
				added = true;
			}
			if (added && !LayOut(m_Texture.width))
			{
				int textureSize = m_Texture.width * 2;
				while (!LayOut(textureSize)) textureSize *= 2;
				if (textureRebuildCallback != null) textureRebuildCallback();
			}
		}

		public bool GetCharacterInfo(char ch, out CharacterInfo info)
		{
			return GetCharacterInfo(ch, out info, 0, FontStyle.Normal);
		}

		/// <summary>False (and an empty info) for a glyph that was not requested into the texture.</summary>
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			if (size <= 0) size = DefaultSize;
			int i;
			if (m_GlyphIndex.TryGetValue(Key(ch, size, style), out i))
			{
				info = m_Glyphs[i];
				return true;
			}
			info = new CharacterInfo();
			return false;
		}

		static long Key(char ch, int size, FontStyle style)
		{
			return ((long)ch << 32) | ((long)size << 8) | (long)(int)style;
		}

		/// <summary>Places every glyph in rows on a texture of that size; false when they do not fit.</summary>
		bool LayOut(int textureSize)
		{
			int x = 0, y = 0, rowHeight = 0;
			Rect[] cells = new Rect[m_Glyphs.Count];
			for (int i = 0; i < m_Glyphs.Count; i++)
			{
				int w = Mathf.CeilToInt(m_Glyphs[i].width) + 1;
				int h = m_Glyphs[i].size + 1;
				if (x + w > textureSize)
				{
					x = 0;
					y += rowHeight;
					rowHeight = 0;
				}
				if (w > textureSize || y + h > textureSize) return false;
				cells[i] = new Rect(x, y, w - 1, h - 1);
				x += w;
				rowHeight = Mathf.Max(rowHeight, h);
			}

			if (m_Texture.width != textureSize) m_Texture.Resize(textureSize, textureSize);
			Color[] pixels = new Color[textureSize * textureSize];
			for (int i = 0; i < cells.Length; i++)
			{
				Rect c = cells[i];
				for (int py = (int)c.y; py < (int)(c.y + c.height); py++)
				{
					for (int px = (int)c.x; px < (int)(c.x + c.width); px++) pixels[py * textureSize + px] = Color.white;
				}
				CharacterInfo info = m_Glyphs[i];
				info.uv = new Rect(c.x / textureSize, c.y / textureSize, c.width / textureSize, c.height / textureSize);
				m_Glyphs[i] = info;
			}
			m_Texture.SetPixels(pixels);
			m_Texture.Apply();
			return true;
		}
	}
}
