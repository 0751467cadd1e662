/*
 * Plays help videos in a movie panel and runs a help mode that flashes help buttons. PlayMovie
 * finds a ShortVideo by title, and PlayShortVideo picks the panel, replay button and player, sets
 * the localized title, then loads a local file or starts the DownloadMovie coroutine, which saves
 * the download under MakerAssets.PATH_VIDEOS and loads it. Player ready and end events show or
 * hide the replay button. The _requestInProgress and _cancelRequest flags coordinate the coroutine
 * with PlayShortVideo and CloseMoviePanel, and OnHelpButtonClicked adds and removes TweenColor
 * components tracked in _tweenColours.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using ArabicSupport;

[Serializable]
public class ShortVideo
{
    public string title;
    public string iconName;
    public bool localFile; // file loaded locally
    public string extension;
    public bool isMovieCapture; // special case, if this is a movie capture the URL and files are saved at a different location
    public string path; // override the file location (used for User Movies)
}

public class HelpManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance wins.
    /// </summary>
    public static HelpManager Instance;
    /// <summary>
    /// True while help mode is on; flipped only by OnHelpButtonClicked.
    /// </summary>
    public bool helping = false;
    public List<UISprite> validHelpButtons = new List<UISprite>();

    /// <summary>
    /// Points to either the texture pair or the capture pair, chosen in PlayShortVideo and read by
    /// the player event handlers.
    /// </summary>
    public GameObject currentMoviePanel;
    public GameObject currentReplayButton;

    public MediaPlayerCtrl easyVideoPlayerForCaptures;

    public Transform borderAnchorTop;
    public Transform borderAnchorBottom;

    /// <summary>
    /// Holds only the TweenColor components this class added, so help mode can destroy exactly
    /// those when it ends.
    /// </summary>
    List<TweenColor> _tweenColours = new List<TweenColor>();
    public ShortVideo[] videos;

    public UITexture movieTexture;
    public UILabel movieTitle;
    public UISprite movieIcon;

    /// <summary>
    /// Needs at least two entries: index 0 is the tween start colour, index 1 the end colour.
    /// </summary>
    public Color[] flashColours;

    public GameObject dropShadowObject;
    public GameObject bottomBorder;

    public GameObject movieCapturePanel;
    public GameObject movieTexturePanel;

    public UITexture movieCaptureTexture;

    public GameObject captureReplayButton;
    public GameObject replayButton;
    public GameObject replayBg;

    public UIButtonSelectable coloursHelpButton;
    public GameObject[] disableObjectsNonStandalone;
    public List<UIButtonSelectable> selectableHelpButtons;
    public List<UIButton> helpButtons;

    // This is the media player for the Android device.
    public MediaPlayerCtrl easyVideoPlayer;
    /// <summary>
    /// Set once a load starts and cleared on the ready event, so an end event during loading does
    /// not show the replay button.
    /// </summary>
    bool isPreparingToPlay = false;

    /// <summary>
    /// Awake overwrites this with ".mp4" before any playback, so lookups and downloads use ".mp4".
    /// </summary>
    string _extension = ".ogv"; // default extension
    public ShortVideo _currentMovie;

    /// <summary>
    /// Set when a new play or a close arrives during a download; DownloadMovie polls it, then
    /// resets both flags.
    /// </summary>
    bool _cancelRequest = false;
    bool _requestInProgress = false;

    bool resizedReplayBtn;
    Vector3 initialReplayBgPosition;

    void Awake()
    {
        Instance = this;

        currentMoviePanel = movieTexturePanel;
        currentReplayButton = replayButton;

        // Binds the colours button to PlayMovie("Colours") by method name, so renaming PlayMovie
        // breaks this binding.
        EventDelegate eventDelegate = new EventDelegate(this, "PlayMovie");
        eventDelegate.parameters[0].value = "Colours";
        EventDelegate.Set(coloursHelpButton.onClickWhenSelecting, eventDelegate);

        dropShadowObject.SetActive(false);

        _extension = ".mp4";
        easyVideoPlayer.gameObject.SetActive(true);

        foreach (GameObject element in disableObjectsNonStandalone)
        {
            element.SetActive(false);
        }


        // Both players share the same ready and end handlers; OnDisable removes them with matching
        // unsubscriptions.
        easyVideoPlayer.OnEnd += OnVideoPlayerEnd;
        easyVideoPlayer.OnReady += OnVideoPlayerReady;
        easyVideoPlayer.OnVideoError += easyVideoPlayer.OnError;

        easyVideoPlayerForCaptures.OnEnd += OnVideoPlayerEnd;
        easyVideoPlayerForCaptures.OnReady += OnVideoPlayerReady;
        easyVideoPlayerForCaptures.OnVideoError += easyVideoPlayerForCaptures.OnError;
    }

    void Update()
    {

    }

    void OnDisable()
    {
        easyVideoPlayer.OnEnd -= OnVideoPlayerEnd;
        easyVideoPlayer.OnReady -= OnVideoPlayerReady;
        easyVideoPlayer.OnVideoError -= easyVideoPlayer.OnError;

        easyVideoPlayerForCaptures.OnEnd -= OnVideoPlayerEnd;
        easyVideoPlayerForCaptures.OnReady -= OnVideoPlayerReady;
        easyVideoPlayerForCaptures.OnVideoError -= easyVideoPlayerForCaptures.OnError;
    }

    void OnVideoPlayerReady()
    {
        isPreparingToPlay = false;
        // A newly ready video hides any replay button left from the previous one.
        if (currentReplayButton.activeSelf)
        {
            currentReplayButton.SetActive(false);
        }
    }

    void OnVideoPlayerEnd()
    {
        // The replay button appears only while the panel is visible and no new video is loading.
        if (currentMoviePanel.activeSelf && !isPreparingToPlay)
        {
            currentReplayButton.SetActive(true);
        }
    }

    /// <summary>
    /// Linear search by exact title; the first match wins on duplicates, and null comes back when
    /// none matches.
    /// </summary>
    ShortVideo GetVideoByName(string movieName)
    {
        for (int i = 0; i < videos.Length; i++)
        {
            if (videos[i].title == movieName)
                return videos[i];
        }
        return null;
    }

    public void PlayMovie(string movie_to_play)
    {
        SocialManager.Instance.LogAnalyticsEvent("Editor", "watched help video", movie_to_play);
        ShortVideo video = GetVideoByName(movie_to_play);
        PlayShortVideo(video);
    }

    public void PlayShortVideo(ShortVideo video) {
        // The capture branch only switches the references; only the texture branch activates its
        // panel here.
        if (video.isMovieCapture) {
            currentMoviePanel = movieCapturePanel;
            currentReplayButton = captureReplayButton;
        } else {
            currentMoviePanel = movieTexturePanel;
            currentReplayButton = replayButton;

            currentMoviePanel.SetActive(true);

            // Starting a help video turns help mode off, removing the button flashing.
            if (helping) {
                OnHelpButtonClicked();
            }
        }

        // Looks up the key "Title" + title, e.g. "TitleColours", and falls back to the raw title
        // when it is empty.
        string localizedTitle = SmartLocalization.LanguageManager.Instance.GetTextValue("Title" + video.title);
        if (string.IsNullOrEmpty(localizedTitle)) {
            localizedTitle = video.title;
        }

        if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR") {
            localizedTitle = ArabicFixer.Fix(localizedTitle, false, false);
        }

        // A running download is not stopped here; the flag makes DownloadMovie dispose it, and the
        // new coroutine waits until that flag is reset.
        if (_requestInProgress)
        {
            _cancelRequest = true;
        }

        // Both players are unloaded so a previous video never keeps playing in the other player.
        easyVideoPlayer.UnLoad();
        easyVideoPlayerForCaptures.UnLoad();

        movieTitle.text = localizedTitle;
        movieIcon.spriteName = video.iconName;

        _currentMovie = video;

        // For a title "Colours": a capture resolves to persistentDataPath + "/Colours.mov",
        // otherwise PATH_VIDEOS + "Colours.mp4".
        string movieFilePath = video.isMovieCapture ? Application.persistentDataPath + "/" + video.title + ".mov" : MakerAssets.PATH_VIDEOS + video.title + _extension;

        FileInfo movieFile = new FileInfo(movieFilePath);

        Debug.Log("exists: " + movieFile.Exists + " at " + movieFilePath);

        if (movieFile.Exists)
        {
            Transform ob = null;
            if (video.isMovieCapture) {
                easyVideoPlayerForCaptures.Load("file://"+movieFilePath);
                ob = easyVideoPlayerForCaptures.transform.parent;
            } else {
                easyVideoPlayer.Load("file://"+movieFilePath);
                ob = easyVideoPlayer.transform.parent;
            }

            while (ob != null)
            {
                Debug.Log("parent " + ob.name + " active " + ob.gameObject.activeSelf);
                ob = ob.parent;
            }
        }
        else
        {
            // A missing file, even a capture, is downloaded by title with _extension and later
            // played by easyVideoPlayer.
            StartCoroutine(DownloadMovie(video.title));
        }

        isPreparingToPlay = true;
    }

    IEnumerator DownloadMovie(string title)
    {
        // Waits for a cancelled earlier download to finish and clear the flag before this one
        // starts.
        while (_cancelRequest)
        {
            yield return null;
        }

        if (SocialManager.Instance.m_bIsConnectedToInternet)
        {

            string url = string.Empty;
            // For "Colours" this gives the server address + "/videos/Colours.mp4".
            url = SocialManager.Instance.activeWebServerAddress + "/videos/" + title + _extension;

            UploadProgressBar progressBar = PopupManager.CreateUploadProgressBar(currentMoviePanel, SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContentDownloading"), null, movieTexture.GetComponent<UIWidget>()).GetComponent<UploadProgressBar>();

            // Shifts the overlay up 2 units and shortens it by 6 to fit inside the movie border.
            progressBar.backgroundOverlay.transform.localPosition += new Vector3(0, 2, 0);
            progressBar.backgroundOverlay.height -= 6;

            _requestInProgress = true;


            WWW www = new WWW(url);

            // Polls once per frame, copying progress (0 to 1) into the slider until done or
            // cancelled.
            while (!www.isDone)
            {
                if (_cancelRequest)
                {
                    www.Dispose();
                    break;
                }

                progressBar.sliderValue = www.progress;

                yield return null;
            }

            progressBar.DeleteMe();

            // The data is saved and played only when not cancelled and the request reported no
            // error.
            if (_cancelRequest == false && string.IsNullOrEmpty(www.error))
            {
                ShortVideo video = GetVideoByName(title);

                string moviePath = MakerAssets.PATH_VIDEOS + video.title + _extension;
                FileStream fileStream = new FileStream(moviePath, FileMode.Create, FileAccess.ReadWrite);

                // FileMode.Create overwrites any existing file; the bytesDownloaded count is
                // written.
                fileStream.Write(www.bytes, 0, www.bytesDownloaded);
                fileStream.Close();

                easyVideoPlayer.Load("file://" + moviePath);
            }

            // Reached after success, error or cancel, so a waiting coroutine can proceed.
            _requestInProgress = false;
            _cancelRequest = false;
        }
        else
        {
            SmartLocalization.LanguageManager ctmlm = SmartLocalization.LanguageManager.Instance;
            // Offline: shows a connection-required popup and closes the panel instead of
            // downloading.
            PopupManager.Instance.ShowInfoPopup(ctmlm.GetTextValue("ConnectionRequiredTitle"), ctmlm.GetTextValue("PopupContentOfflineVideo"), ctmlm.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);

            CloseMoviePanel();
        }
    }

    public void OnHelpButtonClicked()
    {
        helping = !helping;
        if (helping)
        {
            bool hasVisibleButtons = false;

            foreach (UISprite sprite in validHelpButtons)
            {
                // Skips null entries and, in Gears designs, sprites whose parent name contains
                // "Shear".
                if (sprite == null || (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Gears && sprite.transform.parent.name.Contains("Shear")))
                {
                    continue;
                }

                if (sprite.isVisible)
                {
                    hasVisibleButtons = true;
                }

                // Every non-skipped sprite gets a tween, visible or not; visibility only decides
                // whether help mode may stay on.
                _tweenColours.Add(AttachColourTweener(sprite.gameObject));
            }

            if (!hasVisibleButtons)
            {
                ShapeManager.Instance.ShowMessageAtTop("There are no valid help buttons here", string.Empty);
                // No visible button: the recursive call flips helping back to false and destroys
                // the tweens just added.
                OnHelpButtonClicked();
            }
            else if (ReferenceManagerStart.Instance.slidePanel3D.isSlideIn)
            {
                // The colours help button appears only while the 3D slide panel is slid in.
                coloursHelpButton.gameObject.SetActive(true);
            }
        }
        else
        {
            // Destroys each tracked tween from last to first, then empties the list.
            for (int i = _tweenColours.Count; i > 0; i--)
            {
                GameObject.Destroy(_tweenColours[i - 1]);
            }
            _tweenColours.Clear();
            foreach (UISprite sprite in validHelpButtons)
            {
                if (sprite == null || (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Gears && sprite.transform.parent.name.Contains("Shear")))
                {
                    continue;
                }

                // Manipulation controls go back to black, the others to white; sprites under a
                // tracked selectable button keep their colour and scale, since UpdateColor
                // restores them below.
                if (IsManipulationControl(sprite))
                {
                    sprite.color = Color.black;
                }
                else
                {
                    if (sprite.transform.parent != null && sprite.transform.parent.GetComponent<UIButtonSelectable>() != null && this.selectableHelpButtons.Contains(sprite.transform.parent.GetComponent<UIButtonSelectable>()))
                    {
                        continue;
                    }
                    sprite.color = Color.white;
                }
                sprite.gameObject.transform.localScale = Vector3.one;
            }
            foreach (UIButtonSelectable selectableButton in this.selectableHelpButtons)
            {
                selectableButton.UpdateColor(true, true);
            }

            coloursHelpButton.gameObject.SetActive(false);
            coloursHelpButton.gameObject.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Adds a tween to each valid sprite that lacks a tracked one, whether or not help mode is on.
    /// </summary>
    public void UpdateValidHelpButtons()
    {
        foreach (UISprite sprite in validHelpButtons)
        {
            if (sprite == null || (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Gears && sprite.transform.parent.name.Contains("Shear")))
            {
                continue;
            }

            bool alreadyAttached = false;

            // Any TweenColor on the sprite found in _tweenColours counts, so repeated calls do not
            // stack tweens.
            foreach (TweenColor tc in sprite.GetComponents<TweenColor>())
            {
                if (_tweenColours.Contains(tc))
                    alreadyAttached = true;
            }

            if (!alreadyAttached)
                _tweenColours.Add(AttachColourTweener(sprite.gameObject));
        }
    }

    public void CloseMoviePanel()
    {
        Debug.Log("CloseMoviePanel");
        currentMoviePanel.SetActive(false);
        if (helping)
        {
            OnHelpButtonClicked();
        }

        // During a download only the cancel flag is set; DownloadMovie discards the data, and
        // unloading and file removal are skipped.
        if (_requestInProgress)
        {
            _cancelRequest = true;
        }
        else
        {
            easyVideoPlayer.UnLoad();
            easyVideoPlayerForCaptures.UnLoad();

            //this will free up storage on the device by removing the old video files
            DirectoryInfo directory = new DirectoryInfo(MakerAssets.PATH_VIDEOS);
            // Every file in PATH_VIDEOS goes, so the next non-capture video must be downloaded
            // again.
            FileInfo[] files = directory.GetFiles();

            foreach (FileInfo file in files)
            {
                file.Delete();
            }
        }
    }

    TweenColor AttachColourTweener(GameObject obj)
    {
        // Adds a new component on each call; it ping-pongs between flashColours[0] and
        // flashColours[1].
        TweenColor tc = obj.gameObject.AddComponent<TweenColor>();
        tc.from = flashColours[0];
        tc.to = flashColours[1];
        tc.style = UITweener.Style.PingPong;

        return tc;
    }

    public TweenScale AttachScaleTweener(GameObject obj)
    {
        // Pulses the object's scale between 1 and 1.1 in a ping-pong loop.
        TweenScale ts = obj.gameObject.AddComponent<TweenScale>();
        ts.from = Vector3.one;
        ts.to = Vector3.one * 1.1f;
        ts.style = UITweener.Style.PingPong;

        return ts;
    }

    bool IsManipulationControl(UISprite sprite)
    {
        // A sprite counts as a manipulation control when its parent carries the
        // "ManipulationControls" tag.
        return sprite != null && sprite.transform.parent.tag == "ManipulationControls";
    }

    public void ToggleVideoPlayback() {
        // isPaused records whether the video was playing; Stop always runs, and Play follows only
        // when it was not playing.
        bool isPaused = false;
        if (_currentMovie.isMovieCapture) {
            isPaused = easyVideoPlayerForCaptures.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING;
            easyVideoPlayerForCaptures.Stop();
            if (!isPaused) {
                easyVideoPlayerForCaptures.Play();
            }
        } else {
            isPaused = easyVideoPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING;
            easyVideoPlayer.Stop();
            if (!isPaused) {
                easyVideoPlayer.Play();
            }
        }
        CompleteStepsHandler.Instance.deleteVideoWarningObject.SetActive(false);
        // The replay button shows after stopping a playing video and hides when playback restarts.
        currentReplayButton.SetActive(isPaused);
    }
}
