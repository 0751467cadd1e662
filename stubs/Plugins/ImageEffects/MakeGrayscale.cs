// Stand-in for the MakeGrayscale script: shows the given texture on the object's renderer, as a grey copy while enabled.
using UnityEngine;

public class MakeGrayscale : MonoBehaviour
{
	private Texture2D _source;
	private bool _grey;

	public void SetEnabled(bool grey)
	{
		_grey = grey;
		Show();
	}

	public void SetTexture(Texture2D texture)
	{
		_source = texture;
		Show();
	}

	private void Show()
	{
		Renderer target = GetComponent<Renderer>();
		if (target == null || target.material == null)
		{
			return;
		}
		if (_source == null || !_grey)
		{
			target.material.mainTexture = _source;
			return;
		}
		Color[] pixels = _source.GetPixels();
		for (int i = 0; i < pixels.Length; i++)
		{
			float grey = pixels[i].grayscale;
			pixels[i] = new Color(grey, grey, grey, pixels[i].a);
		}
		Texture2D copy = new Texture2D(_source.width, _source.height);
		copy.SetPixels(pixels);
		copy.Apply();
		target.material.mainTexture = copy;
	}
}
