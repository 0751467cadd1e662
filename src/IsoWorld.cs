using UnityEngine;

/// <summary>
/// The walk-around world of the home screen: the hero's home and the town, seen by isoWorldCamera,
/// which follows cameraTarget. heroLocation is the door the hero last went through.
/// </summary>
public class IsoWorld : MonoBehaviour
{
	public static IsoWorld Instance;

	public Camera isoWorldCamera;
	public GameObject cameraTarget;
	public GameObject home;
	public GameObject town;
	public DoorType heroLocation = DoorType.home;

	void Awake()
	{
		Instance = this;
	}

	public void ChangeMap(GameObject from, GameObject to)
	{
		from.SetActive(false);
		to.SetActive(true);
	}

	/// <summary>
	/// Shows or hides the world; when shown, only the map the hero is on is active.
	/// </summary>
	public void ToggleVisibility(bool visible)
	{
		bool inTown = heroLocation != DoorType.home;
		home.SetActive(visible && !inTown);
		town.SetActive(visible && inTown);
		isoWorldCamera.enabled = visible;
	}
}
