/*
 * Fades a full-screen sprite to black and back with a TweenAlpha, and zooms an orthographic
 * camera. FadeToBlack stores a caller and method name; when FadeComplete runs after a fade out it
 * invokes that method through SendMessage, and after a fade in it hides the sprite. Instance is
 * set in Awake.
 */
using UnityEngine;

public class CameraFader : MonoBehaviour
{
    public static CameraFader Instance;
    public UISprite fadeSprite;
	
	
	private TweenAlpha _tweener;
	private Color _transparent;
	
	/// <summary>
	/// Set true when a fade out starts, not when it ends, so FadedOut already reads true during the
	/// fade.
	/// </summary>
	private bool _fadingToBlack;
	private GameObject _caller;
	private string _returnMethodName;
	
	private Camera _zoomingCamera;
	
	//--------------------------------------------------------------------------------------------------------------------
	
	public bool FadedOut { get { return _fadingToBlack; } }
	
	//--------------------------------------------------------------------------------------------------------------------
	
	void Awake()
	{
		Instance = this;
		_tweener = fadeSprite.GetComponent<TweenAlpha>();
		_transparent = Color.black;
		_transparent.a = 0.0f;	
	}
	
	//--------------------------------------------------------------------------------------------------------------------
	
	public void FadeToBlack(float time, GameObject caller, string returnMethodName)
	{
		// Could possibly have interruption issues if MakerSketchUI method gets interrupted
		_tweener.duration = time;
		_fadingToBlack = true;
		_caller = caller;
		// Only one caller is kept; a new FadeToBlack replaces the previous target.
		_returnMethodName = returnMethodName;
		fadeSprite.gameObject.SetActive(true);
		_tweener.PlayForward();
	}
	
	//--------------------------------------------------------------------------------------------------------------------
	
	public void FadeBackIn(float time)
	{
		_tweener.duration = time;
		_fadingToBlack = false;
		// Playing the tween in reverse returns the sprite's alpha to its start.
		_tweener.PlayReverse();	
	}
	
	
	//-------------------------------------------------------------------------------------------------------------------
	
	public void FadeComplete()
	{
		if(_fadingToBlack)
		{
			// Calls the method named by the last FadeToBlack on that caller's GameObject.
			_caller.SendMessage(_returnMethodName);	
		}
		else
		{
			fadeSprite.gameObject.SetActive(false);
		}
	}

	//--------------------------------------------------------------------------------------------------------------------

	public void ZoomCamera(Camera cam, Vector3 zoomTarget, float time, float fromSize, float toSize)
	{
		_zoomingCamera = cam;
		
		// iTween calls SetCameraOrthoSize by name on this GameObject every frame, so renaming that
		// method stops the zoom. For example, from 5 to 3 over 1 second eases out.
		iTween.ValueTo(gameObject, iTween.Hash("from", fromSize, "to", toSize, "time", time, "easetype", "easeOutQuad", "onupdate", "SetCameraOrthoSize"));
		// The camera target moves only when IsoWorld has an iso camera; the size tween runs
		// regardless.
		if(IsoWorld.Instance.isoWorldCamera)
			
		{
			iTween.MoveTo(IsoWorld.Instance.cameraTarget, iTween.Hash("position", zoomTarget, "time", time, "easetype", "easeOutQuad"));
		}
	}

	//--------------------------------------------------------------------------------------------------------------------

	private void SetCameraOrthoSize(float value)
	{
		// Applies the value to the camera passed in the most recent ZoomCamera call.
		_zoomingCamera.orthographicSize = value;
	}
	
	

}
