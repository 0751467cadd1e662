/*
 * Saves numbered PNG frames for video capture: Start fixes the capture frame rate and creates the
 * folder, and each CaptureScreen call made while isVideoCapture is set writes the next
 * img-NNNN.png file.
 */
using UnityEngine;
using System.IO;

public class ScreenShot : MonoBehaviour {
    public static ScreenShot Instance;
    int frames;
    public static string folder = "Assets\\ScreenshotFolder";
    public bool isVideoCapture;
    public int frameRate = 25;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        Time.captureFramerate = frameRate;
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
    }
    public void CaptureScreen()
    {
        if (isVideoCapture)
        {
            string name = string.Format("{0}/img-{1:D04}.png", folder, frames++);
            Application.CaptureScreenshot(name);
        }
    }
}
