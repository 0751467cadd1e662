/*
 * Starts a door transition 0.35 seconds after the hero enters the trigger, and cancels it if any
 * collider leaves first. EnterDoor swaps between the home and town objects, records the
 * destination, and starts a fade to black and a camera zoom. The fader is given this object and
 * the name FadedOut, which opens the destination's screen before fading back in.
 */
using UnityEngine;


public class DoorEnterTrigger : MonoBehaviour
{
	public DoorType doorType;
	public Transform entranceTransform;

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Hero")
		{
			Invoke("EnterDoor", 0.35f);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		CancelInvoke("EnterDoor");
	}

	public void EnterDoor()
	{
		// Any door other than home leads to the town.
		bool toGarden = doorType != DoorType.home;

		IsoWorld.Instance.home.SetActive(!toGarden);
		IsoWorld.Instance.town.SetActive(toGarden);

		IsoWorld.Instance.heroLocation = doorType;

		CameraFader.Instance.FadeToBlack(0.5f, gameObject, "FadedOut");
		Vector3 rootCenteredPosition = transform.position;
		// The zoom aims at the door's position flattened to y = 0.
		rootCenteredPosition.y = 0;
		CameraFader.Instance.ZoomCamera(IsoWorld.Instance.isoWorldCamera, rootCenteredPosition, 0.5f, 17.5f, 5);
	}

	public void FadedOut()
	{
		switch (IsoWorld.Instance.heroLocation)
		{
			case DoorType.gallery:

				// The gallery path also hides the iso world.
				DesignManager.Instance.currentModule = EnuDesignType.Normal;
				DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonGallery, true, false);
				EventManager.EnableHomeScreenCameras(true, false, false);
				IsoWorld.Instance.ToggleVisibility(false);
				break;

			case DoorType.shop:

				ShapeExplorer.Instance.Open(false);
				break;

			case DoorType.academy:

				break;
		}

		CameraFader.Instance.FadeBackIn(0.5f);
	}
}
