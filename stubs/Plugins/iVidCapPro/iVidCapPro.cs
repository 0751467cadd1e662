// Stand-in for the iVidCapPro plugin (iOS screen recorder): there is no photo album, so moving a recording there copies it into one folder.
using System.IO;
using UnityEngine;

public class iVidCapPro : MonoBehaviour
{
	// Copies <persistentDataPath>/<name>.mov into <persistentDataPath>/Album/; false when there is no such recording.
	public bool MoveVideoToAlbum(string videoName)
	{
		string source = Path.Combine(Application.persistentDataPath, videoName + ".mov");
		if (!File.Exists(source))
			return false;
		string album = Path.Combine(Application.persistentDataPath, "Album");
		Directory.CreateDirectory(album);
		File.Copy(source, Path.Combine(album, videoName + ".mov"), true);
		return true;
	}
}
