/*
 * Drives a drawer entry that shows one of three icons (loading, refresh or error), chosen by a
 * string key. While loading, the button and its click handler are turned off. Otherwise a click
 * either repopulates the shapes or shows an offline error popup, depending on which icon is
 * visible.
 */
using UnityEngine;

public class LoadingDrawerItem : MonoBehaviour 
{
    public GameObject loadingIndicatorObject;
    public GameObject refreshIconObject;
    public GameObject errorIconObject;

    public UIButton button;

    public void SwitchIcon(string visibleIcon)
    {
        // Only loadingIndicatorObject is null-checked, so the other two icons and the button must
        // be assigned whenever it is.
        if(loadingIndicatorObject != null)
        {       
            loadingIndicatorObject.SetActive(visibleIcon == "loading");
            refreshIconObject.SetActive(visibleIcon == "refresh");
            errorIconObject.SetActive(visibleIcon == "error");

            if(visibleIcon != "loading")
            {
                button.enabled = true;

                // Removing before adding means repeated calls register the handler once, so one
                // click triggers one action.
                UIEventListener.Get(gameObject).onClick -= OnItemClick;
                UIEventListener.Get(gameObject).onClick += OnItemClick;
            }
            else
            {
                button.enabled = false;

                UIEventListener.Get(gameObject).onClick -= OnItemClick;
            }            
        }
    }

    void OnItemClick(GameObject go)
    {
        // The visible icon decides the action, and the error check only runs when refresh is
        // hidden.
        if(refreshIconObject.activeSelf)
        {
            PopulateAssets.Instance.PopulateShapes(false, EnuDesignType.NoModule, true, false, string.Empty);
        }
        else if(errorIconObject.gameObject.activeSelf)
        {
            PopupManager.Instance.ShowInfoPopup("ERROR", "We couldn't get all your shapes! You'll need to connect to the internet to get the rest", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
        }
    }
}
