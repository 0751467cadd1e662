/*
 * Keeps one static character instance that the static methods Leave, ComeBack and FlyIn animate
 * out or in through its UITweener, slowing or speeding its background action timer as they go.
 * When the leave tween ends, FinishedPositionTween deactivates the object, destroys the character
 * model and its meshes, and asks Unity to unload unused assets. ComeBack either loads a named
 * level additively or reactivates the character and flies it back in.
 */
using UnityEngine;

public class EmmieCharacter : MonoBehaviour
{
	public static EmmieCharacter Instance;
	public GameObject speechBubble;
	public EnableObject backgroundActionEnabler;
	public GameObject[] disableOnLeave;
	public GameObject characterObject;
	public string characterLevel = string.Empty;
	public bool willBeOnScreen = true;

	public static void Leave()
	{
		if (Instance == null)
			return;

		Instance.willBeOnScreen = false;

		UITweener uiTween = Instance.gameObject.GetComponent<UITweener>();
		if (uiTween)
		{
			// A tween that has advanced is reversed with Toggle; one still at its start is simply
			// enabled.
			if (uiTween.tweenFactor > 0)
			{
				uiTween.Toggle();
			}
			else
			{
				uiTween.enabled = true;
			}
		}

		if (Instance.backgroundActionEnabler)
		{
			// While away, background actions fire only every 90 to 120 seconds; FlyIn restores 5
			// to 15.
			Instance.backgroundActionEnabler.timeDelayMin = 90;
			Instance.backgroundActionEnabler.timeDelayMax = 120;
		}

		foreach(GameObject go in Instance.disableOnLeave)
		{
			go.SetActive(false);
		}
	}

	public static void ComeBack()
	{
		if (Instance == null)
			return;

		if (Instance.characterLevel != string.Empty)
		{
			// With a level name set, the level is loaded additively and this method does nothing
			// more.
			Application.LoadLevelAdditive(Instance.characterLevel);
		}
		else
		{
			Instance.willBeOnScreen = true;
			Instance.gameObject.SetActive(true);

			if (Instance.characterObject == null && Instance.characterObject != null)
			{
				Instance.characterObject.transform.parent = Instance.transform;
				Instance.characterObject.transform.localPosition = Vector3.zero;
				Instance.characterObject.transform.localRotation = Quaternion.identity;
				Instance.characterObject.transform.localScale = Vector3.one;
			}

			FlyIn();
		}
	}

	public static void FlyIn()
	{
		UITweener uiTween = Instance.gameObject.GetComponent<UITweener>();
		if (uiTween)
		{
			// A tween that has advanced restarts from its beginning and plays forward; one at its
			// start is toggled.
			if (uiTween.tweenFactor > 0)
			{
				uiTween.ResetToBeginning();
				uiTween.PlayForward();
			}
			else
			{
				uiTween.Toggle();
			}
		}

		if (Instance.backgroundActionEnabler)
		{
			Instance.backgroundActionEnabler.timeDelayMin = 5;
			Instance.backgroundActionEnabler.timeDelayMax = 15;
		}
	}

	void Awake()
	{
		// Each newly awakened character replaces the static reference.
		Instance = this;
	}

	// This makes sure we dump all references to the model and cause the meshes to GC
	public void DestroyAllMeshesRecursive(GameObject parent)
	{
		// Clears each child's mesh, handles that child's own children, then destroys the child, so
		// the whole hierarchy under parent is removed.
		foreach (Transform childTransform in parent.transform)
		{
			MeshFilter meshFilter = childTransform.GetComponent<MeshFilter>();

			if (meshFilter != null && meshFilter.mesh != null)
			{
				meshFilter.mesh = null;
			}

			DestroyAllMeshesRecursive(childTransform.gameObject);
			GameObject.Destroy(childTransform.gameObject);
		}
	}

	public void FinishedPositionTween()
	{
		// Acts only after Leave has cleared willBeOnScreen, so a finished fly-in tween changes
		// nothing.
		if (!willBeOnScreen)
		{
			gameObject.SetActive(false);

			if (characterObject != null)
			{
				DestroyAllMeshesRecursive(characterObject);
				GameObject.Destroy(characterObject);
				characterObject = null;
			}

			Resources.UnloadUnusedAssets();
		}
	}
}
