// Stand-in for the VacuumShaders Texture Adjustments plugin: colour replacement and hue/saturation/lightness shifts done on the texture's pixels.
using UnityEngine;

namespace VacuumShaders.TextureAdjustments
{
	public abstract class AdjustmentBase
	{
		internal abstract Color Adjust(Color pixel);

		// Distance in RGB between two colours.
		internal static float Distance(Color a, Color b)
		{
			float r = a.r - b.r, g = a.g - b.g, bl = a.b - b.b;
			return Mathf.Sqrt(r * r + g * g + bl * bl);
		}
	}

	// Pixels within threshold of keyColor become targetColor (their alpha is kept).
	public class Adjust_ColorReplace : AdjustmentBase
	{
		public Color keyColor = Color.white;
		public Color targetColor = Color.white;
		public float threshold = 0.1f;

		public Adjust_ColorReplace(bool enabled)
		{
		}

		internal override Color Adjust(Color pixel)
		{
			if (Distance(pixel, keyColor) > threshold)
			{
				return pixel;
			}
			return new Color(targetColor.r, targetColor.g, targetColor.b, pixel.a);
		}
	}

	// Shifts hue (degrees), saturation and lightness (-100..100) of every pixel, or with
	// SELECTION_TYPE.Range only of the pixels within threshold of keyColor.
	public class Adjust_HueSaturateLightness : AdjustmentBase
	{
		public enum SELECTION_TYPE { All, Range }

		public float hue;
		public float saturation;
		public float lightness;
		public Color keyColor = Color.white;
		public float threshold = 0.1f;
		public SELECTION_TYPE selectionType = SELECTION_TYPE.All;

		public Adjust_HueSaturateLightness(bool enabled)
		{
		}

		internal override Color Adjust(Color pixel)
		{
			if (selectionType == SELECTION_TYPE.Range && Distance(pixel, keyColor) > threshold)
			{
				return pixel;
			}
			float max = Mathf.Max(pixel.r, Mathf.Max(pixel.g, pixel.b));
			float min = Mathf.Min(pixel.r, Mathf.Min(pixel.g, pixel.b));
			float l = (max + min) * 0.5f;
			float d = max - min;
			float h = 0f, s = 0f;
			if (d > 0f)
			{
				s = l > 0.5f ? d / (2f - max - min) : d / (max + min);
				if (max == pixel.r) h = (pixel.g - pixel.b) / d + (pixel.g < pixel.b ? 6f : 0f);
				else if (max == pixel.g) h = (pixel.b - pixel.r) / d + 2f;
				else h = (pixel.r - pixel.g) / d + 4f;
				h *= 60f;
			}
			h = Mathf.Repeat(h + hue, 360f) / 360f;
			s = Mathf.Clamp01(s + saturation / 100f);
			l = Mathf.Clamp01(l + lightness / 100f);
			if (s <= 0f)
			{
				return new Color(l, l, l, pixel.a);
			}
			float q = l < 0.5f ? l * (1f + s) : l + s - l * s;
			float p = 2f * l - q;
			return new Color(HueToChannel(p, q, h + 1f / 3f), HueToChannel(p, q, h), HueToChannel(p, q, h - 1f / 3f), pixel.a);
		}

		private static float HueToChannel(float p, float q, float t)
		{
			t = Mathf.Repeat(t, 1f);
			if (t < 1f / 6f) return p + (q - p) * 6f * t;
			if (t < 0.5f) return q;
			if (t < 2f / 3f) return p + (q - p) * (2f / 3f - t) * 6f;
			return p;
		}
	}

	public static class TextureAdjustments
	{
		// Writes source with every adjustment applied in order into destination (made, or remade
		// at the source's size, when needed). Nothing happens without a readable (Texture2D) source.
		public static void RenderAll(Texture texture, ref Texture2D destination, AdjustmentBase[] adjustments)
		{
			Texture2D source = texture as Texture2D;
			if (source == null)
			{
				return;
			}
			if (destination == null || destination.width != source.width || destination.height != source.height)
			{
				destination = new Texture2D(source.width, source.height, TextureFormat.ARGB32, false);
			}
			Color[] pixels = source.GetPixels();
			if (adjustments != null)
			{
				for (int i = 0; i < pixels.Length; i++)
				{
					foreach (AdjustmentBase adjustment in adjustments)
					{
						if (adjustment != null)
						{
							pixels[i] = adjustment.Adjust(pixels[i]);
						}
					}
				}
			}
			destination.SetPixels(pixels);
			destination.Apply();
		}
	}
}
