// Stand-in for the TextureScale script: resizes a texture in place with bilinear filtering.
using UnityEngine;

public static class TextureScale
{
	public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
	{
		// Returns without doing anything on a null texture or a size below 1, and scales on one
		// thread. The TextureScale script splits the rows across threads and throws on a null
		// texture.
		if (texture == null || newWidth <= 0 || newHeight <= 0)
		{
			return;
		}
		int width = texture.width, height = texture.height;
		Color[] source = texture.GetPixels();
		Color[] result = new Color[newWidth * newHeight];
		for (int y = 0; y < newHeight; y++)
		{
			float sy = Mathf.Clamp((y + 0.5f) * height / newHeight - 0.5f, 0f, height - 1);
			int y0 = (int)sy, y1 = Mathf.Min(y0 + 1, height - 1);
			float fy = sy - y0;
			for (int x = 0; x < newWidth; x++)
			{
				float sx = Mathf.Clamp((x + 0.5f) * width / newWidth - 0.5f, 0f, width - 1);
				int x0 = (int)sx, x1 = Mathf.Min(x0 + 1, width - 1);
				float fx = sx - x0;
				Color bottom = Color.LerpUnclamped(source[y0 * width + x0], source[y0 * width + x1], fx);
				Color top = Color.LerpUnclamped(source[y1 * width + x0], source[y1 * width + x1], fx);
				result[y * newWidth + x] = Color.LerpUnclamped(bottom, top, fy);
			}
		}
		texture.Resize(newWidth, newHeight);
		texture.SetPixels(result);
		texture.Apply();
	}
}
