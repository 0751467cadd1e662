/*
 * Connects three tab buttons to materials and a ColorPicker. The selected tab's material becomes
 * current, and its colour is loaded into the picker; SetCurrentColor writes a new colour to that
 * material and to the matching DesignInfo field. With no middle material it runs in wheel mode,
 * where left and right hold wheels and bearings; otherwise left, middle and right hold trucks,
 * bushings and base.
 */
using UnityEngine;

public class MaterialColorPicker : MonoBehaviour
{
	// UIButton for selecting
	public UIButtonSelectable		buttonTabLeft;
	public UIButtonSelectable		buttonTabMiddle;
	public UIButtonSelectable		buttonTabRight;
	
	// Material that's being modified
	public Material					materialTabLeft;
	public Material					materialTabMiddle;
	public Material					materialTabRight;

	private Material				currentMaterial = null;
	
	public ColorPicker				colorPicker		= null;

	private DesignInfo				designInfo;

	private bool					bInitDone = false;
	private bool					bIsWheelColorPicker = false;
	public bool						hasAnyColorChanged = false;
	/// <summary>
	/// Init runs here only if it has not already run; then the selected tab is loaded into the
	/// picker.
	/// </summary>
	void Start()
	{
		if(bInitDone == false)
		{
			Init ();
		}
		OnTabChanged(null);
	}
	public void Init()
	{
		bInitDone	= true;
		// Wheel mode is decided once, by whether a middle material was assigned; the middle button
		// is still bound, so it must exist.
		bIsWheelColorPicker = materialTabMiddle == null;
		UIEventListener tab1Listener = UIEventListener.Get(buttonTabLeft.gameObject);
		tab1Listener.onClick = OnTabChanged;
		
		UIEventListener tab2Listener = UIEventListener.Get(buttonTabMiddle.gameObject);
		tab2Listener.onClick = OnTabChanged;
		
		UIEventListener tab3Listener = UIEventListener.Get(buttonTabRight.gameObject);
		tab3Listener.onClick = OnTabChanged;
	}
	
	void OnClick()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// When no visible tab is selected, currentMaterial keeps its previous value. The picker's
	/// cursor moves only while the picker object is active.
	/// </summary>
	void OnTabChanged(GameObject go)
	{
		if(buttonTabLeft.gameObject.activeSelf == true && buttonTabLeft.isSelected == true)
		{
			currentMaterial = materialTabLeft;
		}
		else if(buttonTabMiddle.gameObject.activeSelf == true && buttonTabMiddle.isSelected == true)
		{
			currentMaterial = materialTabMiddle;
		}
		else if(buttonTabRight.gameObject.activeSelf == true && buttonTabRight.isSelected == true)
		{
			currentMaterial = materialTabRight;
		}

		if(currentMaterial != null)
		{
			colorPicker.activeColor = currentMaterial.color;
		}

		if(colorPicker.gameObject.activeSelf == true)
		{
			colorPicker.PointAtActiveColor();
		}
	}
	/// <summary>
	/// A null design leaves the materials unchanged but still clears designInfo.
	/// </summary>
	public void SetCurrentDesign(DesignInfo design)
	{
		designInfo = design;
		if (designInfo != null)
		{
			if (bIsWheelColorPicker)
			{
				materialTabLeft.color = designInfo.colorWheels;
				materialTabRight.color = designInfo.colorBearings;
			}
			else
			{
				materialTabLeft.color = designInfo.colorTrucks;
				materialTabMiddle.color = designInfo.colorBushings;
				materialTabRight.color = designInfo.colorBase;
			}
			OnTabChanged(null);
		}
	}

	public void SetCurrentColor(Color newColor)
	{
		if(currentMaterial != null)
		{
			currentMaterial.color = newColor;
			hasAnyColorChanged = true;
		}
		else
		{
			return;
		}

		// Any material other than the left or middle one falls to the last branch, so the right
		// tab writes bearings or base. SetCurrentDesign must have set designInfo first.
		if (currentMaterial == materialTabLeft)
		{
			if (bIsWheelColorPicker)
			{
				designInfo.colorWheels = newColor;
			}
			else
			{
				designInfo.colorTrucks = newColor;
			}
		}
		else if (currentMaterial == materialTabMiddle)
		{
			designInfo.colorBushings = newColor;
		}
		else
		{
			if (bIsWheelColorPicker)
			{
				designInfo.colorBearings = newColor;
			}
			else
			{
				designInfo.colorBase = newColor;
			}
		}
	}
}
