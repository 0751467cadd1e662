// Stand-in for the Unity engine: a CPU-side texture with real RGBA pixels (rows from the bottom, as in Unity).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		Color32[] m_Pixels;
		int m_Owner;	// Instantiate copies the object shallowly: a copy takes its own pixels before writing

		Color32[] Writable()
		{
			if (m_Owner != GetInstanceID()) { m_Pixels = (Color32[])m_Pixels.Clone(); m_Owner = GetInstanceID(); }
			return m_Pixels;
		}

		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }

		/// <summary>
		/// The mipmap and linear arguments are ignored. Unity uses them to set the mip count and
		/// the color space, while here only level 0 exists.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			this.format = format;
			Allocate(width, height);
		}

		void Allocate(int w, int h)
		{
			m_Width = Math.Max(0, w);
			m_Height = Math.Max(0, h);
			m_Pixels = new Color32[m_Width * m_Height];
			m_Owner = GetInstanceID();
			if (!HasAlpha)
				for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i].a = 255;
		}

		bool HasAlpha => format != TextureFormat.RGB24 && format != TextureFormat.PVRTC_RGB4;
		bool IsCompressed => format == TextureFormat.PVRTC_RGB4 || format == TextureFormat.PVRTC_RGBA4;

		int Wrap(int v, int size)
		{
			if (wrapMode == TextureWrapMode.Clamp) return Mathf.Clamp(v, 0, size - 1);
			v %= size;
			return v < 0 ? v + size : v;
		}

		Color32 Fix(Color32 c)
		{
			if (!HasAlpha) c.a = 255;
			return c;
		}

		public Color GetPixel(int x, int y)
		{
			if (m_Pixels.Length == 0) return new Color();
			return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			Writable()[y * m_Width + x] = Fix(color);
		}

		public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			Color[] result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
			return result;
		}

		public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();

		public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			SetPixels32(x, y, blockWidth, blockHeight, colors == null ? null : Array.ConvertAll(colors, c => (Color32)c));
		}

		public void SetPixels32(Color32[] colors) { SetPixels32(0, 0, m_Width, m_Height, colors); }

		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			Color32[] px = Writable();
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					px[(y + j) * m_Width + x + i] = Fix(colors[j * blockWidth + i]);
		}

		void CheckBlock(int x, int y, int w, int h)
		{
			if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
				throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + w + " > " + m_Width + " or " + y + " + " + h + " > " + m_Height + ")");
		}

		// Nothing is uploaded: the pixels are the texture.
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		public bool Resize(int width, int height)
		{
			Allocate(width, height);
			return true;
		}

		// PNG loads as ARGB32, anything else (JPG) as RGB24; data that is no image gives Unity's 8x8 red placeholder.
		public bool LoadImage(byte[] data)
		{
			ImageResult img = null;
			try
			{
				if (data != null && data.Length > 0) img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception) { img = null; }
			if (img == null)
			{
				format = TextureFormat.ARGB32;
				Allocate(8, 8);
				for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color32(255, 0, 0, 255);
				return false;
			}
			bool png = data.Length > 4 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
			format = png ? TextureFormat.ARGB32 : TextureFormat.RGB24;
			Allocate(img.Width, img.Height);
			byte[] d = img.Data;
			for (int y = 0; y < m_Height; y++)
			{
				int src = (m_Height - 1 - y) * m_Width * 4;
				for (int x = 0; x < m_Width; x++, src += 4)
					m_Pixels[y * m_Width + x] = Fix(new Color32(d[src], d[src + 1], d[src + 2], d[src + 3]));
			}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			if (IsCompressed) { Debug.LogError("Unsupported texture format - needs to be ARGB32, RGBA32, RGB24 or Alpha8"); return null; }
			return Encode(false, 0);
		}

		public byte[] EncodeToJPG() => EncodeToJPG(75);

		public byte[] EncodeToJPG(int quality)
		{
			if (IsCompressed) { Debug.LogError("Unsupported texture format - needs to be ARGB32, RGBA32, RGB24 or Alpha8"); return null; }
			return Encode(true, Mathf.Clamp(quality, 1, 100));
		}

		byte[] Encode(bool jpg, int quality)
		{
			int comp = jpg || !HasAlpha ? 3 : 4;
			byte[] data = new byte[m_Width * m_Height * comp];
			int k = 0;
			for (int y = m_Height - 1; y >= 0; y--)
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = m_Pixels[y * m_Width + x];
					data[k++] = c.r; data[k++] = c.g; data[k++] = c.b;
					if (comp == 4) data[k++] = c.a;
				}
			var cc = comp == 4 ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue;
			using (MemoryStream ms = new MemoryStream())
			{
				ImageWriter w = new ImageWriter();
				if (jpg) w.WriteJpg(data, m_Width, m_Height, cc, ms, quality);
				else w.WritePng(data, m_Width, m_Height, cc, ms);
				return ms.ToArray();
			}
		}

		// Uncompressed formats are read into the pixels (rows from the bottom); compressed (PVRTC) data is
		// only checked for its length: it is not decoded and the pixels stay as they are.
		public void LoadRawTextureData(byte[] data)
		{
			if (IsCompressed)
			{
				int need = m_Width * m_Height / 2;
				if (data.Length < need) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
				return;
			}
			int bpp = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 ? 1 : 4;
			if (data.Length < m_Width * m_Height * bpp) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
			Color32[] px = Writable();
			for (int i = 0, s = 0; i < px.Length; i++, s += bpp)
			{
				switch (format)
				{
					case TextureFormat.RGB24: px[i] = new Color32(data[s], data[s + 1], data[s + 2], 255); break;
					case TextureFormat.Alpha8: px[i] = new Color32(255, 255, 255, data[s]); break;
					case TextureFormat.ARGB32: px[i] = new Color32(data[s + 1], data[s + 2], data[s + 3], data[s]); break;
					case TextureFormat.BGRA32: px[i] = new Color32(data[s + 2], data[s + 1], data[s], data[s + 3]); break;
					// Any other format is read as 4 bytes in RGBA order, whatever that format's
					// real layout is in Unity.
					default: px[i] = new Color32(data[s], data[s + 1], data[s + 2], data[s + 3]); break;
				}
			}
		}

		// There is no rendered frame to read: the area is filled with the main camera's background colour
		// (opaque black without a camera), clipped to the texture.
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			Camera cam = Camera.main;
			Color32 fill = cam != null ? Fix((Color32)cam.backgroundColor) : new Color32(0, 0, 0, 255);
			int w = (int)source.width, h = (int)source.height;
			Color32[] px = Writable();
			for (int y = Math.Max(0, destY); y < Math.Min(m_Height, destY + h); y++)
				for (int x = Math.Max(0, destX); x < Math.Min(m_Width, destX + w); x++)
					px[y * m_Width + x] = fill;
		}
	}
}
