/*
 * Tracks warnings as a map from warning text to the objects it applies to. A warning icon fades in
 * while any warning exists and fades out when none remain. AddWarning and RemoveWarning keep each
 * object listed once per warning and drop a warning whose list empties. They then call
 * UpdateWarnings to set the icon's target visibility, and Update moves the sprite's alpha toward
 * it by 0.05 per frame. ToggleWarnings cycles a display mode that OnGUI uses to draw an icon, plus
 * the warning text in mode 2, at each listed object's screen position.
 */
using System.Collections.Generic;
using UnityEngine;


public class WarningManager : MonoBehaviour
{
	public bool useWarnings;
	public GameObject warningTooltipObj;
	public UISprite sprite;
	public Texture warningTooltipTex;
	public GUISkin warningGUISkin;
	
	/// <summary>
	/// Keyed by warning text; each list holds the objects that warning applies to.
	/// </summary>
	public Dictionary<string, List<GameObject>> currentWarnings;
	public float textCharacterXMinimum;
	public float textSizeYMinimum;
	public float avatarArmsSizeMinimum;
	public float avatarHandsSizeMinimum;
	public float shapeMinimumSize;
	public float shapeMinimumHeight;

	bool iconVisible = false;
	/// <summary>
	/// Mode 0 draws nothing, 1 draws icons only, and 2 draws icons and text. ToggleWarnings cycles
	/// 0, 1, 2, 0.
	/// </summary>
	private int displayType = 0;
	private static WarningManager instance;
	
	public Camera currentCamera;
	Transform popupsCameraTransform;
	
	
	/// <summary>
	/// Null unless a component with useWarnings set has woken; after that it returns the last such
	/// component.
	/// </summary>
	public static WarningManager Instance
	{
		get
		{
			return instance;
		}
	}
	
	private void Awake()
	{
		if ( useWarnings == true )
		{
			instance = this;
		}
		
		currentWarnings = new Dictionary<string, List<GameObject>>();
		// Cameras are looked up by name, so ShapesCamera and PopupsCamera must exist when this
		// wakes, or the member access on a null result throws.
		currentCamera = GameObject.Find("ShapesCamera").GetComponent<Camera>();
		popupsCameraTransform = GameObject.Find( "PopupsCamera" ).transform;
		displayType = 0;
	}
	
	
	public void ToggleWarnings()
	{		
		displayType++;
		if ( displayType == 3 )
		{
			displayType = 0;
		}
	}
	
	public void AddWarning( string warning, GameObject obj )
	{
		// A new warning gets a one-object list. An existing warning gets the object appended only
		// if it is absent; otherwise this returns early without refreshing visibility.
		if( currentWarnings.ContainsKey( warning ) == false )
		{
			List<GameObject> list = 
				new List<GameObject>();
			list.Add( obj );
			currentWarnings.Add( warning, list );
		}
		else
		{
			List <GameObject> list = currentWarnings[warning];
			for( int i = 0; i < list.Count; ++i )
			{
				if( list[i] == obj )
				{
					return;
				}
			}
			list.Add( obj );
			currentWarnings[warning] = list;
		}
		UpdateWarnings();
	}
	
	public void RemoveWarning( string warning, GameObject obj )
	{
		if( currentWarnings.ContainsKey( warning ) == true )
		{
			List <GameObject> list = currentWarnings[warning];
			for( int i = 0; i < list.Count; ++i )
			{
				if( list[i] == obj )
				{
					list.RemoveAt(i);
				}
			}
			// When a warning's list empties, its key is dropped, so the dictionary count reflects
			// live warnings only.
			if( list.Count == 0 )
			{
				currentWarnings.Remove( warning );
			}
			else
			{
				currentWarnings[warning] = list;
			}
		}
		// Visibility is refreshed even when the warning was not present.
		UpdateWarnings();
	}
	
	/// <summary>
	/// With instantHide, the icon snaps to transparent, the tooltip hides at once and the display
	/// mode resets. Otherwise the icon fades out through Update.
	/// </summary>
	public void ClearAllWarnings( bool instantHide = false )
	{
		currentWarnings.Clear();
		if( instantHide == true )
		{
			InstantHide();
		}
		else
		{
			UpdateWarnings();
		}
	}
	
	public void CheckObjectForWarnings( GameObject obj, bool remove, bool add )
	{
		// Collects each warning key that lists obj, once per key, then removes or re-adds obj
		// under those keys. Remove wins when both flags are set.
		List<string> badKeys = new List<string>();
		foreach( string key in currentWarnings.Keys )
		{
			List<GameObject> list = currentWarnings[key];
			foreach( GameObject thisObj in list )
			{
				if( thisObj == obj )
				{
					bool alreadyAdded = false;
					for( int i = 0; i < badKeys.Count; ++i )
					{
						if( badKeys[i] == key )
						{
							alreadyAdded = true;
						}
					}
					if( alreadyAdded == false)
					{
						badKeys.Add( key );
					}
				}
			}
		}
		
		if( badKeys.Count > 0 )
		{
			foreach( string key in badKeys )
			{
				if( remove == true )
				{
					RemoveWarning( key, obj );
				}
				else if( add == true )
				{
					AddWarning( key, obj );
				}
			}
		}
	}
	
	public void InstantHide()
	{
		Color c = sprite.color;
		c.a = 0.0f;
		sprite.color = c;
		iconVisible = false;
		displayType = 0;
		warningTooltipObj.SetActive( false );
	}
	
	/// <summary>
	/// Only sets the target state. With warnings present, the tooltip object is activated now;
	/// hiding waits until the fade in Update reaches zero.
	/// </summary>
	void UpdateWarnings()
	{
		// do I have any warnings?
		if( currentWarnings.Count > 0 )
		{
			warningTooltipObj.SetActive( true );
			iconVisible = true;
		}
		else
		{
			iconVisible = false;
		}
	}
	
	// Update is called once per frame
	private void Update()
	{
		if( iconVisible == true )
		{
			if( sprite.color.a < 1.0f )
			{
				Color c = sprite.color;
				// At 0.05 per frame, a full fade takes about 20 frames, and alpha can pass 1 or 0
				// by less than one step.
				c.a += 0.05f;
				sprite.color = c;
			}
		}
		
		if( iconVisible == false )
		{
			if( sprite.color.a > 0.0f )
			{
				Color c = sprite.color;
				c.a -= 0.05f;
				sprite.color = c;
				if( sprite.color.a <= 0.0f )
				{
					warningTooltipObj.SetActive( false );
				}
			}
		}
	}
	
	void OnGUI()
	{
		GUI.skin = warningGUISkin;
		if ( displayType > 0 )
		{
			// Nothing is drawn while a text input or yes/no popup is open under PopupsCamera.
			if ( popupsCameraTransform.Find( "TextInputPopup" ) != null ||
				 popupsCameraTransform.Find( "PopupYesNo" ) != null )
			{
				return;
			}
			
			foreach( string key in currentWarnings.Keys )
			{
				List<GameObject> list = currentWarnings[key];
				foreach( GameObject obj in list )
				{
					if( obj != null )
					{
						// WorldToScreenPoint measures y up from the bottom, while GUI rects
						// measure y down from the top, so y is flipped with Screen.height - v.y.
						Vector3 v = currentCamera.WorldToScreenPoint( obj.transform.position );
						if( displayType == 2 ) // text and textures
						{
							Vector2 size = GUI.skin.label.CalcSize( new GUIContent(key) );
							// The text is centred on the object, 30 pixels below the icon's
							// centre.
							GUI.Label(new Rect(v.x-(size.x/2), Screen.height - v.y - (size.y/2) + 30, size.x, size.y), key );
						}
						// The icon texture is drawn at its native size, centred on the object's
						// screen position.
						GUI.DrawTexture(new Rect(v.x-(warningTooltipTex.width/2),Screen.height-v.y-(warningTooltipTex.height/2),warningTooltipTex.width,warningTooltipTex.height),warningTooltipTex);
					}
				}
			}
		}
	}
}
