/*
 * On start, shows the shared character and builds its model from the prefab if it has none,
 * parenting it with zeroed local position and rotation and unit scale. It then flies the character
 * in, enables the main camera's UITweener and destroys its own object, so it acts once per load.
 */
using UnityEngine;

public class EmmieLoader : MonoBehaviour
{	
	public GameObject characterPrefabBasic;	

	void Start()
	{
		EmmieCharacter.Instance.willBeOnScreen = true;
		EmmieCharacter.Instance.gameObject.SetActive(true);

		if (EmmieCharacter.Instance.characterObject == null)
		{
			EmmieCharacter.Instance.characterObject = Instantiate(characterPrefabBasic);
			EmmieCharacter.Instance.characterObject.transform.parent = EmmieCharacter.Instance.transform;
			EmmieCharacter.Instance.characterObject.transform.localPosition = Vector3.zero;
			EmmieCharacter.Instance.characterObject.transform.localRotation = Quaternion.identity;
			EmmieCharacter.Instance.characterObject.transform.localScale = Vector3.one;
		}
		
		EmmieCharacter.FlyIn();
		Camera.main.gameObject.GetComponent<UITweener>().enabled = true;
		
		GameObject.Destroy(gameObject);
	}
}
