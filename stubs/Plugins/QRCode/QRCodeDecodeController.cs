// Stand-in for the QR code scanner plugin: no camera; the host hands it a picture, decoded with ZXing.Net.
using System;
using System.IO;
using UnityEngine;
using ZXing;

public class QRCodeDecodeController : MonoBehaviour
{
	public event Action<string> onQRScanFinished;

	bool working = true;

	public void StopWork()
	{
		working = false;
	}

	// Host hook: the camera saw a QR code holding text; raises onQRScanFinished as a decoded picture does.
	public void Scanned(string text)
	{
		if (working && onQRScanFinished != null)
			onQRScanFinished(text);
	}

	// Host hook: decodes the QR code in a PNG/JPG file; raises onQRScanFinished and returns the text, or null.
	public string DecodeImageFile(string path)
	{
		Texture2D texture = new Texture2D(2, 2);
		texture.LoadImage(File.ReadAllBytes(path));
		return DecodeTexture(texture);
	}

	// Host hook: decodes the QR code in a picture; raises onQRScanFinished and returns the text, or null.
	public string DecodeTexture(Texture2D texture)
	{
		if (!working)
			return null;
		int width = texture.width;
		int height = texture.height;
		Color32[] pixels = texture.GetPixels32();
		byte[] rgb = new byte[width * height * 3];
		for (int y = 0; y < height; y++)
		{
			// Texture rows run bottom-up; the decoder wants the picture top-down.
			int source = (height - 1 - y) * width;
			for (int x = 0; x < width; x++)
			{
				Color32 c = pixels[source + x];
				int i = (y * width + x) * 3;
				rgb[i] = c.r;
				rgb[i + 1] = c.g;
				rgb[i + 2] = c.b;
			}
		}
		BarcodeReaderGeneric reader = new BarcodeReaderGeneric();
		reader.Options.PossibleFormats = new[] { BarcodeFormat.QR_CODE };
		reader.Options.TryHarder = true;
		Result result = reader.Decode(new RGBLuminanceSource(rgb, width, height, RGBLuminanceSource.BitmapFormat.RGB24));
		if (result == null)
			return null;
		if (onQRScanFinished != null)
			onQRScanFinished(result.Text);
		return result.Text;
	}
}
