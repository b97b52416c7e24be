// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture: textures with real pixels, PNG through BigGustave.
using System;
using BigGustave;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get { return 0; } }
		public virtual int height { get { return 0; } }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }

		/// <summary>Copies the rect (x from the left, y from the bottom) of a pixel buffer into another, clipped to both.</summary>
		internal static void CopyBlock(Color[] src, int srcWidth, int srcHeight, int srcX, int srcY, int blockWidth, int blockHeight,
			Color[] dst, int dstWidth, int dstHeight, int dstX, int dstY)
		{
			for (int row = 0; row < blockHeight; row++)
			{
				int sy = srcY + row, dy = dstY + row;
				if (sy < 0 || sy >= srcHeight || dy < 0 || dy >= dstHeight) continue;
				for (int col = 0; col < blockWidth; col++)
				{
					int sx = srcX + col, dx = dstX + col;
					if (sx < 0 || sx >= srcWidth || dx < 0 || dx >= dstWidth) continue;
					dst[dy * dstWidth + dx] = src[sy * srcWidth + sx];
				}
			}
		}
	}

	public sealed class Texture2D : Texture
	{
		int m_Width;
		int m_Height;
		Color[] m_Pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = new Color[width * height];
			this.format = format;
			wrapMode = TextureWrapMode.Repeat;
			filterMode = FilterMode.Bilinear;
		}

		public override int width { get { return m_Width; } }
		public override int height { get { return m_Height; } }
		public TextureFormat format { get; private set; }

		public Color[] GetPixels()
		{
			return (Color[])m_Pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length != m_Pixels.Length)
			{
				Debug.LogError("SetPixels failed: the array has " + (colors == null ? 0 : colors.Length) + " colors, the texture " + m_Pixels.Length + " pixels");
				return;
			}
			Array.Copy(colors, m_Pixels, colors.Length);
		}

		/// <summary>Uploads to the graphics card in Unity; here the pixels already are where they are read from.</summary>
		public void Apply()
		{
		}

		/// <summary>New size; like Unity, the pixels are undefined afterwards (here cleared).</summary>
		public bool Resize(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = new Color[width * height];
			return true;
		}

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			RenderTexture rt = RenderTexture.active;
			Color[] src;
			int srcWidth, srcHeight;
			if (rt != null)
			{
				src = rt.m_Pixels;
				srcWidth = rt.width;
				srcHeight = rt.height;
			}
			else
			{
				// Nothing is rendered, so the screen is blank.
				srcWidth = Screen.width;
				srcHeight = Screen.height;
				src = new Color[srcWidth * srcHeight];
				for (int i = 0; i < src.Length; i++) src[i] = Color.black;
			}
			CopyBlock(src, srcWidth, srcHeight, (int)source.x, (int)source.y, (int)source.width, (int)source.height,
				m_Pixels, m_Width, m_Height, destX, destY);
		}

		/// <summary>The pixels as a PNG file (rows from the top, as PNG stores them).</summary>
		public byte[] EncodeToPNG()
		{
			PngBuilder builder = PngBuilder.Create(m_Width, m_Height, true);
			for (int y = 0; y < m_Height; y++)
			{
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = m_Pixels[y * m_Width + x];
					builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, m_Height - 1 - y);
				}
			}
			return builder.Save();
		}

		/// <summary>Takes the size and pixels of a PNG file; false (texture unchanged) when the data is not one.</summary>
		public bool LoadImage(byte[] data)
		{
			Png png;
			try
			{
				png = Png.Open(data);
			}
			catch (Exception)
			{
				return false;
			}
			int w = png.Width, h = png.Height;
			Color[] pixels = new Color[w * h];
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					Pixel p = png.GetPixel(x, h - 1 - y);
					pixels[y * w + x] = new Color32(p.R, p.G, p.B, p.A);
				}
			}
			m_Width = w;
			m_Height = h;
			m_Pixels = pixels;
			format = png.HasAlphaChannel ? TextureFormat.ARGB32 : TextureFormat.RGB24;
			return true;
		}

		protected internal override Object CloneAsset()
		{
			Texture2D copy = (Texture2D)base.CloneAsset();
			copy.m_Pixels = (Color[])m_Pixels.Clone();
			return copy;
		}
	}

	/// <summary>A render target; nothing renders into it here, so its pixels stay clear.</summary>
	public sealed class RenderTexture : Texture
	{
		internal Color[] m_Pixels;
		int m_Width;
		int m_Height;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
			m_Pixels = new Color[width * height];
		}

		public static RenderTexture active { get; set; }

		public override int width { get { return m_Width; } }
		public override int height { get { return m_Height; } }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
	}
}
