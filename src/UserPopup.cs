/*
 * Fills and shows a user profile popup. SetUser stores the user id and name and, when online, asks
 * SocialManager for that user's info, passing HandleSocialEvents' object as the target.
 * FillUserData writes a user's stats, level and description into the labels and starts loading the
 * avatar. Instance points to the popup only while it is enabled, and ClosePopup destroys it.
 */
using System;
using SmartLocalization;
using UnityEngine;

public class UserPopup : MonoBehaviour
{
    public UILabel userNameLabel;
    
    public UILabel artistNameLabel;
    
    public UILabel levelNumLabel;
    
    public UILabel levelNameLabel;
    
    public UILabel medalsCountLabel;
    
    public UILabel medalsLabel;
    
    public UILabel joinDateLabel;
    
    public UILabel descriptionLabel;
    
    public UILabel locationLabel;
    
    public Transform backgroundTransform;
    
    public UITexture avatarTexture;
    
    public UISprite levelSprite;
    
    public GameObject picLoadingIndicator;
    
    public UILabel designCountLabel;
    
    public UILabel commentsLabel;
    
    public UILabel likeCountLabel;
    
    public UILabel viewCountLabel;
    
    public UILabel downloadsLabel;

    public UILabel followerCountLabel;

    public Color noDescriptionTextColour;
    
    [HideInInspector]
    public int currentUserId;
    
    [HideInInspector]
    public bool isFollowedByMe;
    
    private static UserPopup instance = null;
    
    public static UserPopup Instance
    {
        get
        {
            return UserPopup.instance;
        }
    }
    
    private void Awake()
    {
    }
    
    private void OnEnable()
    {
        // Instance is set on each enable and cleared on any disable.
        UserPopup.instance = this;
    }
    
    private void OnDisable()
    {
        UserPopup.instance = null;
    }

    public void SetUser(int nID, string sName)
    {
        this.currentUserId = nID;
        this.userNameLabel.text = sName;
        // When offline, only the id and name are set and no info request is made.
        if (SocialManager.IsConnectedToInternet)
        {
            SocialManager.Instance.GetUserInfo(this.currentUserId, HandleSocialEvents.Instance.gameObject);
        }
    }
    
    public void FillUserData(string sName, string sDescription, string pictureUrl, int nComments, int nDownloads, int nDesigns, int nViews, int nLikes, int nFollowers, bool bIsFollowedByMe, int medals, int levelNum, string levelName)
    {
        this.userNameLabel.text = sName;
        this.artistNameLabel.text = sName;
        this.isFollowedByMe = bIsFollowedByMe;
        
        // An empty description shows localized placeholder text in noDescriptionTextColour. A null
        // description is not equal to empty here, so it goes to the else branch.
        if (sDescription == string.Empty)
        {
            this.descriptionLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("UserPopupNoDescription");
            descriptionLabel.color = this.noDescriptionTextColour;
        }
        else
        {
            this.descriptionLabel.text = sDescription;
        }
        
        this.designCountLabel.text = nDesigns.ToString();
        this.commentsLabel.text = nComments.ToString();
        this.downloadsLabel.text = nDownloads.ToString();
        this.viewCountLabel.text = nViews.ToString();
        this.likeCountLabel.text = nLikes.ToString();
        this.followerCountLabel.text = nFollowers.ToString();
        this.medalsCountLabel.text = medals.ToString();
        // The localized medals word is trimmed of leading and trailing spaces only.
        this.medalsLabel.text = SocialManager.Instance.medalsLocalisation(medals).Trim(new char[] { ' ' });
        this.levelNameLabel.text = levelName;
        this.levelNumLabel.text = LanguageManager.Instance.GetTextValue("UserInfoLevelShorthand") + " " + levelNum;
        // The two-digit format pads the level, so level 7 selects sprite sm_lvl_07.
        this.levelSprite.spriteName = "sm_lvl_" + levelNum.ToString("00");
        
        // A null or empty url, or one containing atlas, falls back to the bundled default picture
        // and hides the loading indicator. Otherwise the picture url is appended to the server
        // address and loaded by a coroutine started on SocialManager.
        if (pictureUrl == null || pictureUrl == string.Empty || pictureUrl.Contains("atlas"))
        {
            this.picLoadingIndicator.SetActive(false);
            this.avatarTexture.mainTexture = Resources.Load("default_hero_pics/full") as Texture2D;
        }
        else
        {
            string sURL = SocialManager.Instance.m_sApplicationServerAddress + pictureUrl;
            SocialManager.Instance.StartCoroutine(SocialManager.Instance.GetUserPicture(sURL, null, this.avatarTexture, false, this.picLoadingIndicator));
            this.picLoadingIndicator.SetActive(true);
        }
    }
    
    public void ClosePopup()
    {
        UnityEngine.Object.Destroy(base.gameObject);
    }
}
