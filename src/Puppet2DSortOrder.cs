/*
 * Caches the renderers of the two assigned arm objects in Awake, then lets callers set each arm's
 * sorting order or reset both to 3.
 */
using UnityEngine;

public class Puppet2DSortOrder : MonoBehaviour {

	public Puppet2D_SortingLayer leftArmObject;
	public Puppet2D_SortingLayer rightArmObject;

	private Renderer _leftArm;
	private Renderer _rightArm;

    void Awake()
    {
    	_leftArm = leftArmObject.GetComponent<Renderer> ();
		_rightArm = rightArmObject.GetComponent<Renderer> ();
    }

	public void AdjustLeftArmSortOrder (int index)
	{
		_leftArm.sortingOrder = index;
	}

	public void AdjustRightArmSortOrder (int index)
	{
		_rightArm.sortingOrder = index;
	}

	public void ResetArmSortValues()
	{
		_leftArm.sortingOrder = 3;
		_rightArm.sortingOrder = 3;
	}
}
