using System.Net;

/// <summary>
/// An image download made with HttpWebRequest. The response callback writes the file (completePath)
/// or keeps the bytes (data) and queues the request in SocialManager.tempImages.
/// </summary>
public class RequestWithImage
{
	public HttpWebRequest request;
	public string purpose;
	public DesignInfo canvasInfo;
	public string completePath;
	public byte[] data;
}
