/*
 * Drives one hidden SoundCloud widget iframe in the page hosting the Unity player by building
 * JavaScript strings and running them with Application.ExternalEval. Init creates the iframe,
 * whose element id comes from id. The playback, mute and volume methods look that iframe up again
 * by the same id, and Delete removes it. So Init must run before the others can reach a widget,
 * and each sound needs its own id.
 */
using System;
using UnityEngine;

public class DataModelSound
{
	public string streamUrl = string.Empty;

	public int id;

	public float oLenght;

	public float length;

	public bool isMutted;

	public float volume = 1f;

	public DataModelSound()
	{
	}

	public void Init()
	{
		// The lookup before creating lets a repeated Init reuse the existing iframe instead of
		// adding a second one. streamUrl is escaped because it sits inside a single-quoted
		// JavaScript literal.
		string script = "var stream_url = '" + DataModelSound.EscapeJs(this.streamUrl) + "'+'?client_id=YOUR_SOUNDCLOUD_CLIENT_ID';\nvar iframe = document.querySelector('#frame" + this.id + "');\nif (iframe == null) {\niframe = document.createElement('iframe');\niframe.id = 'frame" + this.id + "';\niframe.src = 'http://w.soundcloud.com/player/?url=' + stream_url + '&single_active=false&show_user=false&show_artwork=false&show_comments=false&show_bpm=false&show_playcount=false&download=false&sharing=false&buying=false&liking=false';\niframe.width = '0';\niframe.height = '0';\niframe.style.position = 'relative';\niframe.style.zIndex = '-1';\niframe.style.bottom = '50px';\niframe.style.filter = 'alpha(opacity=0)';\niframe.style.opacity = '0.0';\niframe.frameborder = '0';\ndocument.getElementById('unityPlayer').appendChild(iframe);\n}";
		Application.ExternalEval(script);
	}

	public void Delete()
	{
		string script = "var iframe = document.querySelector('#frame" + this.id + "');\nif (iframe != null) { document.getElementById('unityPlayer').removeChild(iframe); }";
		Application.ExternalEval(script);
	}

	public void Mute(bool mute)
	{
		this.isMutted = mute;
		// Muting sets the widget's volume to 0 and unmuting puts back the last volume set, so
		// the same call twice leaves the player as it is.
		string script = "var iframe = document.querySelector('#frame" + this.id + "');\nvar widget = SC.Widget(iframe);\nwidget.setVolume(" + (mute ? 0f : this.volume * 100f) + ")";
		Application.ExternalEval(script);
	}

	public void Play(float ft)
	{
		// seekTo takes milliseconds, so a start time of 2.5 seconds becomes seekTo(2500) before
		// play begins.
		string script = string.Concat(new object[]
		{
			"var iframe = document.querySelector('#frame",
			this.id,
			"');\nvar widget = SC.Widget(iframe);\nwidget.seekTo(",
			ft * 1000f,
			");\nwidget.play();"
		});
		Application.ExternalEval(script);
	}

	public void Stop()
	{
		string script = "var iframe = document.querySelector('#frame" + this.id + "');\nvar widget = SC.Widget(iframe);\nwidget.pause()";
		Application.ExternalEval(script);
	}

	public void SetVolume(float vol)
	{
		// The widget takes volume on a 0 to 100 scale, so a vol of 0.4 is sent as setVolume(40),
		// while the 0 to 1 value is kept for Mute to restore.
		this.volume = vol;
		string script = string.Concat(new object[]
		{
			"var iframe = document.querySelector('#frame",
			this.id,
			"');\nvar widget = SC.Widget(iframe);\nwidget.setVolume(",
			vol * 100f,
			")"
		});
		Application.ExternalEval(script);
	}

	private static string EscapeJs(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return string.Empty;
		}
		// Backslashes are doubled first so that the backslashes added by the later replacements
		// are not doubled again, and '<' is written as its hex escape so no literal '<' reaches
		// the script text.
		return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n").Replace("<", "\\x3c");
	}
}
