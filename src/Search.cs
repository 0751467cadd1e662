/*
 * Runs gallery searches for designs. OnInputSubmit checks connectivity and logs the search, then
 * OnSubmit(string) prepares the gallery and calls the three-argument OnSubmit at offset 0. That
 * overload compares the text, module type and other-user mode with the previous call to decide
 * whether this is a new search. It then filters owned designs locally, requests matching designs
 * from SocialManager, or shows the stored searched designs when offline. OnSortButtonClicked maps
 * gallery buttons to the sort fields used in requests and resubmits the previous text. The
 * previous-search fields and the sort fields are shared by all of these methods.
 */
using UnityEngine;
using System;
using DesignerEntities;
using DesignerEntitiesExtensions;

public class Search : MonoBehaviour {

    /// <summary>
    /// Stays null when Awake returns early, so Instance can be null in those scenes.
    /// </summary>
    private static Search instance = null;
    public static Search Instance
    {
        get
        {
            return instance;
        }
    }

    public UIInput input;

    /// <summary>
    /// The sort direction and field sent with every request and folded into
    /// GetCurrentSearchOptions; OnSortButtonClicked rewrites them.
    /// </summary>
    public string sCurrentShowBy = "desc";
    public string sCurrentOrderBy = "hot";
    public DateTime sCurrentSearchDate;

    public UIPopupList searchOptions;

    /// <summary>
    /// Joins the order, direction, last text and last type with spaces, then appends the author id
    /// when browsing another user's designs and " hof" when hallOfFame is true. For example, the
    /// defaults with text "car" and type 3 give "hot desc car 3".
    /// </summary>
    public string GetCurrentSearchOptions(bool hallOfFame = false)
    {
        return sCurrentOrderBy + " " + sCurrentShowBy + " " + sPreviousInputText + " " + nPreviousType + (DesignManager.Instance.isOtherUserDesigns ? " " + authorToSearchFor : "") + (!hallOfFame ? "" : " hof");
    }

    public string sPreviousInputText = string.Empty;
    /// <summary>
    /// Starting at -2 makes the first search count as new unless the module type is also -2.
    /// </summary>
    public int nPreviousType = -2;

    public string selectedOption = "Hot";
    public string selectedScope = "World";

    public bool isNewSearch = true;

    public bool isSearchRequestRunning = false;

    public bool onlyFollowedUsers = false;

    public int authorToSearchFor = 0;
    public void SearchButtonPressed()
    {
        OnInputSubmit();
    }

    /// <summary>
    /// nLimit is the page size for the first page (offset 0); later pages request one row of
    /// wrapContent.columnCount designs instead.
    /// </summary>
    public int nLimit = 10;
    public int nOffset = 0;

    public bool bWasSearchingByUser = false;

    void Awake()
    {
		// Registration is skipped only when ReferenceManagerSplash has no instance and one of
		// these two scenes is loaded.
		if(ReferenceManagerSplash.Instance==null){
			if(Application.loadedLevelName=="Maker3DStart" || Application.loadedLevelName=="Maker3DEditor"){
				return;
			}
		}
    	instance = this;
    }

	void Start () 
    {
	    
	}


    public void ClearSearch()
    {
        // Clears both the bound value and the visible label, then silences the curator and returns
        // to the main gallery.
        input.value = string.Empty;
        input.label.text = string.Empty;
        DesignManager.Instance.curatorSpeechBubble.SaySomething(string.Empty, string.Empty);
        DesignManager.Instance.buttonClearResultsObject.SetActive(false);
        DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonGallery,true,false);
    }

    public void OnInputSubmit()
    {
        // A typed search always leaves other-user mode, so OnSubmit sends author -1.
        DesignManager.Instance.isOtherUserDesigns = false;

        if (SocialManager.Instance.m_bIsConnectedToInternet)
        {
            SocialManager.Instance.LogAnalyticsEvent("Gallery", "Searched for designs", input.value);
            SocialManager.Instance.AwardPoints("search_gallery");
            OnSubmit(input.value);
       
        }
        else
        {
            // Offline, only an info popup is shown and no request is made.
            SmartLocalization.LanguageManager lm = SmartLocalization.LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("ConnectionRequiredTitle"), lm.GetTextValue("ConnectionErrorTryAgain"), lm.GetTextValue("ButtonOk"), null, "",false, PopupType.message, "", "");
        }
    }

    public void OnSubmit(string sInputText)
    {
        // Non-empty text outside Competition configures the gallery for a search. Otherwise a
        // gallery is restored: the other-users gallery, searched with the label text, or else the
        // current gallery, falling back to the previous one and then the main gallery.
        if (sInputText != string.Empty && DesignManager.Instance.currentModule != EnuDesignType.Competition)
        {
            DesignManager.Instance.ConfigureGalleryForSearch(sInputText);
        }
        else
        {
            if (DesignManager.Instance.isOtherUserDesigns)
            {
                DesignManager.Instance.currentGallery = DesignManager.Instance.buttonOtherUsersDesigns;
                DesignManager.Instance.ConfigureGalleryForSearch(Instance.input.label.text);
            }
            else
            {
                if (DesignManager.Instance.currentGallery == null) DesignManager.Instance.currentGallery = (DesignManager.Instance.previousGallery != null ? DesignManager.Instance.previousGallery : DesignManager.Instance.buttonGallery);
                DesignManager.Instance.UpdateDesignButtons(Competition.Instance.inHallOfFame);
                DesignManager.Instance.currentGallery.isSelected = true;
            }
        }

        // Writes the text back into the field, then always requests the first page.
        input.value = sInputText;
        OnSubmit(sInputText, true, 0);
    }

    public void OnSubmit(string sInputText, bool bShowLoadingIndicator, int offset)
    {
        // A null text logs a warning and returns before any state changes.
        if (sInputText == null)
        {
            Debug.LogWarning("null input text in OnSubmit");
            return;
        }

        // Only the first page shows the loading indicator and resets the gallery; later offsets
        // add to what is already shown.
        if (offset == 0)
        {
            DesignManager.Instance.ShowLoadingIndicator();
            DesignManager.Instance.ResetGallery();
        }


        bool isSearchingForOtherUsersDesigns = DesignManager.Instance.isOtherUserDesigns;
        int nInputTypeSearch = DesignManager.Instance.currentModuleTypeSelected;

        
        // For example, scrolling the same text to offset 20 is not new, so the offset is kept,
        // while changing the module type makes the search new and forces the offset to 0 further
        // down.
        isNewSearch = sInputText != sPreviousInputText || nInputTypeSearch != nPreviousType || (isSearchingForOtherUsersDesigns != bWasSearchingByUser);

        if (isNewSearch) DesignManager.Instance.ClearSearchedDesigns();

        // These values are stored before the request so the next paging call compares against this
        // one.
        sPreviousInputText = sInputText;
        nPreviousType = nInputTypeSearch;
        bWasSearchingByUser = isSearchingForOtherUsersDesigns;

        // Text beginning with an underscore is still searched, but the field is emptied.
        if (sInputText.StartsWith("_"))
        {
            input.value = string.Empty;
        }
                
        // Commas become spaces and runs of spaces collapse, so "red,, car" is sent as "red car".
        string sSearch = sInputText.Replace(',', ' ');
        string[] tokens = sSearch.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);


        if (tokens != null)
        {
            sSearch = string.Join(" ", tokens);
        }

        // Type 10 is sent to the server as -1.
        if (nInputTypeSearch == 10) nInputTypeSearch = -1;

        // With My designs open in the profile panel, the search filters owned designs locally and
        // sends no request.
        if (DesignManager.Instance.buttonMyDesigns.isSelected && UserSettings.Instance.profileMasterPanel.activeSelf)
        {
            DesignManager.Instance.ShowFilteredOwnedDesigns();
        }
        else if (SocialManager.IsConnectedToInternet)
        {
			DesignManager.Instance.onlineLastGalleryChange = true;
			
            // The caller's offset is used only when continuing the same search; a new search
            // always starts at 0.
            int offsetLocal = 0;

            if (isNewSearch)
            {
                DesignManager.Instance.ClearSearchedDesigns();
            }
            else
            {
                offsetLocal = offset;
            }

            instance.isSearchRequestRunning = true;

            // The first page asks for nLimit designs (10 by default); later pages ask for one row,
            // for example 4 when the grid has four columns.
            int limit = (offset == 0) ? instance.nLimit : DesignManager.Instance.wrapContent.columnCount;

            // The hall-of-fame flag counts only in the Competition module.
            bool bInHallOfFame = (DesignManager.Instance.currentModule == EnuDesignType.Competition) ? Competition.Instance.inHallOfFame : false;

            Debug.Log("Search hof: " + bInHallOfFame + " keywords " + sSearch);
            if (DesignManager.Instance.currentGallery == null ) DesignManager.Instance.currentGallery = DesignManager.Instance.buttonHot;
            string gallery = (DesignManager.Instance.isOtherUserDesigns) ? DesignManager.Instance.buttonOtherUsersDesigns.name : DesignManager.Instance.currentGallery.name;
            int competitionId = -1;
            // Check whether "Current entries" in competition is selected.
            if (DesignManager.Instance.currentModule == EnuDesignType.Competition && DesignManager.Instance.buttonCurrentEntries.isSelected)
            {
			// competitionId stays -1 unless Current entries is selected in Competition.
			competitionId = Competition.Instance.currentCompetitionDetails.id;
            }
            string gallerySources = gallery + " " + GetCurrentSearchOptions();            

            // The author id is sent only in other-user mode, and HandleSocialEvents' GameObject is
            // passed along with the request.
            SocialManager.Instance.GetMatchingLevels(sSearch, nInputTypeSearch,
                (isSearchingForOtherUsersDesigns) ? authorToSearchFor : -1, false, limit, offsetLocal, sCurrentOrderBy, sCurrentShowBy, selectedScope,
                DesignManager.Instance.buttonLikedDesigns.isSelected, false, HandleSocialEvents.Instance.gameObject,
                gallerySources, bInHallOfFame, competitionId);
        }
        else
        {
         	  // Offline, the searched designs are cleared, and searchedDesigns is then shown from
         	  // index 0.
         	  DesignManager.Instance.onlineLastGalleryChange = false;
      		  DesignManager.Instance.ClearSearchedDesigns();
		      DesignManager.Instance.StartShowDesigns(DesignManager.Instance.searchedDesigns, 0);
        }
    }
    
    public void OnSortButtonClicked(UIButtonSelectable button)
    {
        DesignManager.Instance.ShowLoadingIndicator();

        // Kept so that only a real change of option or scope triggers a new search further down.
        string oldOption = selectedOption;
        string oldScope = selectedScope;

        // Hot, Current entries and Hall of fame all sort as Hot; scope buttons set the scope to
        // the button's own name.
        if (button == DesignManager.Instance.buttonHot || button == DesignManager.Instance.buttonCurrentEntries || button == DesignManager.Instance.buttonHallOfFame) { selectedOption = "Hot"; }
        else if (button == DesignManager.Instance.buttonTop) { selectedOption = "Most Liked"; }
        else if (button == DesignManager.Instance.buttonNewest) { selectedOption = "Newest"; }

        if (button == DesignManager.Instance.buttonWorld || button == DesignManager.Instance.buttonSchool || button == DesignManager.Instance.buttonClass)
        {
            selectedScope = button.name;
            DesignManager.Instance.curatorSpeechBubble.SaySomething((button == DesignManager.Instance.buttonWorld) ? "SelectWorld" : (button == DesignManager.Instance.buttonSchool) ? "SelectSchool" : "SelectClass", string.Empty);
        }
        else if (button == DesignManager.Instance.buttonHot) { DesignManager.Instance.curatorSpeechBubble.SaySomething("SelectHot", string.Empty); }
        else if (button == DesignManager.Instance.buttonNewest) { DesignManager.Instance.curatorSpeechBubble.SaySomething("SelectNew", string.Empty); }
        else if (button == DesignManager.Instance.buttonTop) { DesignManager.Instance.curatorSpeechBubble.SaySomething("SelectTop", string.Empty); }
        else if (button == DesignManager.Instance.buttonHallOfFame) { DesignManager.Instance.curatorSpeechBubble.SaySomething("SelectWinners", string.Empty); }
        else if (button == DesignManager.Instance.buttonCurrentEntries) { DesignManager.Instance.curatorSpeechBubble.SaySomething("SelectCurrentEntries", string.Empty); }
        // The current gallery follows whichever of My designs, Liked or the main gallery is
        // selected.
        if (DesignManager.Instance.buttonMyDesigns.isSelected && UserSettings.Instance.profileMasterPanel.activeSelf) { DesignManager.Instance.currentGallery = DesignManager.Instance.buttonMyDesigns; }
        else if (DesignManager.Instance.buttonLikedDesigns.isSelected) { DesignManager.Instance.currentGallery = DesignManager.Instance.buttonLikedDesigns; }
        else { DesignManager.Instance.currentGallery = DesignManager.Instance.buttonGallery; }

        // The two competition buttons always resubmit, even when pressed again with unchanged
        // options.
        if (oldOption != selectedOption || oldScope != selectedScope || button == DesignManager.Instance.buttonCurrentEntries || button == DesignManager.Instance.buttonHallOfFame)
        {
            // Every option sorts descending; only the order field changes, to hot, views, likes or
            // dates.
            if (selectedOption == "Hot" || selectedOption == "School")
            {
                sCurrentShowBy = "desc";
                sCurrentOrderBy = "hot";
            }
            else if (selectedOption == "Most Viewed")
            {
                sCurrentShowBy = "desc";
                sCurrentOrderBy = "views";
            }
            else if (selectedOption == "Most Liked")
            {
                sCurrentShowBy = "desc";
                sCurrentOrderBy = "likes";
            }
            else if (selectedOption == "Newest")
            {
                sCurrentShowBy = "desc";
                sCurrentOrderBy = "dates";
            }
            // Sort locally for "My designs"
            if (DesignManager.Instance.buttonMyDesigns.isSelected && UserSettings.Instance.profileMasterPanel.activeSelf)
            {
                DesignManager.Instance.ResetGallery();
                DesignManager.Instance.SortWithCurrentSortOptions(ref DesignManager.Instance.ownedDesigns);
                DesignManager.Instance.ShowFilteredOwnedDesigns();


            }
            // Do the actual search in other modes.
            else
            {
                if (button == DesignManager.Instance.buttonCurrentEntries || button == DesignManager.Instance.buttonHallOfFame)
                {
                    // Competition buttons also switch hall-of-fame mode and drop the search text.
                    Competition.Instance.inHallOfFame = button == DesignManager.Instance.buttonHallOfFame;
                    sPreviousInputText =string.Empty;
                }

				// Blanking the stored text makes non-empty text count as a new search in OnSubmit,
				// so it restarts at offset 0 with the new sort fields; the results are cleared
				// here either way.
				string previousText = sPreviousInputText;
				sPreviousInputText = string.Empty;                
				DesignManager.Instance.ClearSearchedDesigns();

                OnSubmit(previousText);
            }
            // Logged once per effective sort change, on both the local and the server path.
            SocialManager.Instance.LogAnalyticsEvent("Gallery", "Change sorting option", selectedOption);    
        }
    }
}
