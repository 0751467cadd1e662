// Stand-in for the EasyMovieTexture plugin: a video player that keeps its state; nothing is decoded or shown.
using System.IO;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
	public enum MEDIAPLAYER_STATE
	{
		NOT_READY,
		READY,
		END,
		PLAYING,
		PAUSED,
		STOPPED,
		ERROR,
	}

	public enum MEDIAPLAYER_ERROR
	{
		MEDIA_ERROR_UNKNOWN = 1,
		MEDIA_ERROR_IO = -1004,
	}

	public delegate void VideoReady();
	public delegate void VideoEnd();
	public delegate void VideoError(MEDIAPLAYER_ERROR errorCode, MEDIAPLAYER_ERROR errorCodeExtra);

	public VideoReady OnReady;
	public VideoEnd OnEnd;
	public VideoError OnVideoError;

	public string m_strFileName;
	public bool m_bAutoPlay = true;

	MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
	bool loading;

	public void Load(string strFileName)
	{
		m_strFileName = strFileName;
		state = MEDIAPLAYER_STATE.NOT_READY;
		loading = true;
	}

	// Becomes ready on the frame after Load, or fails when a file:// path does not exist.
	void Update()
	{
		if (!loading)
			return;
		loading = false;
		string path = m_strFileName.StartsWith("file://") ? m_strFileName.Substring(7) : null;
		if (path != null && !File.Exists(path))
		{
			state = MEDIAPLAYER_STATE.ERROR;
			if (OnVideoError != null)
				OnVideoError(MEDIAPLAYER_ERROR.MEDIA_ERROR_IO, MEDIAPLAYER_ERROR.MEDIA_ERROR_UNKNOWN);
			return;
		}
		state = MEDIAPLAYER_STATE.READY;
		if (OnReady != null)
			OnReady();
		if (m_bAutoPlay)
			Play();
	}

	public void Play()
	{
		if (state != MEDIAPLAYER_STATE.NOT_READY && state != MEDIAPLAYER_STATE.ERROR)
			state = MEDIAPLAYER_STATE.PLAYING;
	}

	public void Stop()
	{
		if (state == MEDIAPLAYER_STATE.PLAYING || state == MEDIAPLAYER_STATE.PAUSED)
			state = MEDIAPLAYER_STATE.STOPPED;
	}

	public void UnLoad()
	{
		loading = false;
		state = MEDIAPLAYER_STATE.NOT_READY;
	}

	public MEDIAPLAYER_STATE GetCurrentState()
	{
		return state;
	}

	public void OnError(MEDIAPLAYER_ERROR errorCode, MEDIAPLAYER_ERROR errorCodeExtra)
	{
		Debug.LogError("MediaPlayerCtrl error: " + errorCode + " " + errorCodeExtra);
	}

	// Host hook: the video has played to its end.
	public void FinishPlayback()
	{
		if (state != MEDIAPLAYER_STATE.PLAYING)
			return;
		state = MEDIAPLAYER_STATE.END;
		if (OnEnd != null)
			OnEnd();
	}
}
