/*
 * Checks a create-account form and passes its username, nickname, password and class name to
 * SocialManager. An empty field gets a red border, which stays until the user types in that field
 * again.
 */
using UnityEngine;
using ArabicSupport;

public class PopupCreateAccount : MonoBehaviour {
	
	public UIInput usernameUIInput;
	public UIInput nicknameUIInput;
	public UIInput passwordUIInput;
	public GameObject submitButton;
	public GameObject cancelButton;
	
	Color UIInputColor;
	// Use this for initialization
	void Start ()
	{
		// Stores the normal border colour, taken from the first child UIInput's sprite, so
		// OnTextChanged can restore it later.
		UIInputColor = GetComponentInChildren<UIInput> ().GetComponentInChildren<UISprite> ().color;	
	}

	public void OnTextChanged(UISprite border)
	{
		// Only a red border, which a failed submit sets, is reset; any other colour is left alone.
		if(border.color==Color.red)
			border.color = UIInputColor;
	}
		
	public void OnSubmitCreateStudent()
	{
		//if fields are empty set border red and return, otherwise pass in info
		bool bIntro = false;
		// All three fields are checked before the method returns, so every empty field is marked
		// in a single press.
		if(string.IsNullOrEmpty(usernameUIInput.value))
		{			
			UISprite widget = usernameUIInput.gameObject.GetComponentInChildren<UISprite>();
			widget.color= Color.red;
			bIntro = true;
		}
		
		if(string.IsNullOrEmpty(nicknameUIInput.value))
		{
			UISprite widget = nicknameUIInput.gameObject.GetComponentInChildren<UISprite>();
			widget.color= Color.red;
			bIntro = true;
		}
		
		if(string.IsNullOrEmpty(passwordUIInput.value))
		{
			UISprite widget = passwordUIInput.gameObject.GetComponentInChildren<UISprite>();
			widget.color= Color.red;
			bIntro = true;			
		}		
		
		if(bIntro)
			return;
		
		DesignManager.Instance.ShowLoadingIndicator(false);

		string className= string.Empty;

		// While the class dropdown is visible, its choice is sent, with "All Classes" sent as
		// "General"; otherwise the text of the fixed class label is sent.
		if(LoginRegistationManagerNew.Instance.classesPopup.gameObject.activeSelf)
		{
			className = LoginRegistationManagerNew.Instance.classesPopup.value;

			if(className== "All Classes")
				className = "General";
		}
		else
			className = LoginRegistationManagerNew.Instance.classNameLabel.text;

		SocialManager.Instance.CreateAccountWithUsername(usernameUIInput.value,string.Empty,HandleSocialEvents.Instance.gameObject,SocialManager.Instance.m_sGroupUsername,nicknameUIInput.value,className,passwordUIInput.value);
	}

	public void EnableDisableColliders(bool enable)
	{
		// Sets every BoxCollider on this object and its children to the given enabled state.
		BoxCollider[] collider = GetComponentsInChildren<BoxCollider>();
		foreach(BoxCollider col in collider)
		{
			col.enabled=enable;
		}
	}

}
