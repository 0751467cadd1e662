/*
 * Holds one student's profile data and fills a row of NGUI labels and a picture from it. The
 * constructor or SetDetails copies the fields. SetDetails also picks the singular or plural
 * localization key for the design count and moves that label after the number. It then either
 * shows a bundled default picture or starts a SocialManager coroutine that loads one while the
 * loading indicator is shown.
 */
using UnityEngine;

public class StudentDetails : MonoBehaviour {
    public UILabel labelName;
	public UILabel labelClass;
    public UITexture heroTexture;
    public UILabel labelNumDesignsValue;
    public UILabel labelNumDesigns;
    public UILabel labelLevel;
    public GameObject imageLoadingIndicator;

    public string userUID;
    public string userName;
    public string pictureUrl;
    public string level;
    public string numDesigns;
    public string className;

    public StudentDetails () {
	
	}

    public StudentDetails (string _userUID, string _userName, string _pictureUrl, string _level, string _numDesigns, string _className){
        userUID = _userUID;
        userName = _userName;
        pictureUrl = _pictureUrl;
        level = _level;
        numDesigns = _numDesigns;
		className = _className;
    }

    public void SetDetails(StudentDetails student){
        userUID = student.userUID;
        userName = student.userName;
        pictureUrl = student.pictureUrl;
        numDesigns = student.numDesigns;
        level = student.level;
		className = student.className;
        labelName.text = userName;
        labelNumDesignsValue.text = numDesigns;

        SL_NGUILabel numDesignsLabel = labelNumDesigns.GetComponent<SL_NGUILabel>();
        // numDesigns must parse as an integer, and a count of exactly 1 selects the singular key.
        if(int.Parse(numDesigns) == 1)
            numDesignsLabel.localizedKey = "LoginStepGroupOneDesign";
        else
            numDesignsLabel.localizedKey = "LoginStepGroupDesigns";
        
            
        // Shifts the word label right by the value label's width so the word follows the number.
        labelNumDesigns.transform.localPosition += new Vector3(
            (float)labelNumDesignsValue.width, 0f, 0f);
        
        labelLevel.text = level;
        if(string.IsNullOrEmpty(pictureUrl) || pictureUrl.Contains("atlas://"))
        {
            imageLoadingIndicator.SetActive(false);
            heroTexture.mainTexture = Resources.Load("default_hero_pics/thumb") as Texture2D;
        }
        else
        {
             imageLoadingIndicator.SetActive(true);
			 SocialManager.Instance.StartCoroutine (
			 	SocialManager.Instance.GetUserPicture (
				 	SocialManager.Instance.m_sApplicationServerAddress + pictureUrl,
                    null,
				 	heroTexture,
				 	false,
				 	imageLoadingIndicator)
			 	);
        }
    }
}
