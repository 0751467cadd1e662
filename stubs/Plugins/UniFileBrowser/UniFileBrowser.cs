// Stand-in for the UniFileBrowser plugin: the file picker is the host's; it answers with NextPath or later through CompletePick.
using System;

public class UniFileBrowser
{
	public static UniFileBrowser use = new UniFileBrowser();

	// Host/test setting: when set, the next OpenFileWindow answers with this path at once (then it is cleared).
	public static string NextPath;

	Action<string> pendingCallback;
	Action closeCallback;

	public string[] FileExtensions { get; private set; }
	public string WindowTitle { get; private set; }
	public bool IsPicking { get { return pendingCallback != null; } }

	public void SetFileExtensions(string[] extensions)
	{
		FileExtensions = extensions;
	}

	public void SendWindowCloseMessage(Action function)
	{
		closeCallback = function;
	}

	public void OpenFileWindow(Action<string> function, string title = "", string buttonText = "")
	{
		WindowTitle = title;
		pendingCallback = function;
		if (NextPath != null)
		{
			string path = NextPath;
			NextPath = null;
			CompletePick(path);
		}
	}

	// Host hook: answers the open window with a path; a null or empty path closes the window as cancelled.
	public void CompletePick(string path)
	{
		Action<string> callback = pendingCallback;
		pendingCallback = null;
		if (callback == null)
			return;
		if (string.IsNullOrEmpty(path))
		{
			if (closeCallback != null)
				closeCallback();
			return;
		}
		callback(path);
	}
}
