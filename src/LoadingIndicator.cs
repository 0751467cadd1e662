/*
 * Shows a background with a looping spinner sized to fit a parent area. The spin starts on enable
 * when spinAtStart is set, and again whenever SetSize runs.
 */
using UnityEngine;

public class LoadingIndicator : MonoBehaviour 
{
    public UISprite background;
    public UISprite spinner;
    public UIForwardEvents forwardEvents;
    public bool spinAtStart = false;

    void OnEnable()
    {
        if(spinAtStart)
            iTween.RotateBy(spinner.gameObject,iTween.Hash("z",-1,"time",3f,"easetype","easeInOutQuad","looptype","loop"));
    }
    
    void OnDisable()
    {
        CancelInvoke();
    }
    
    public void DeleteMe () 
    {
        // Moves the object up to its grandparent, then destroys it at once rather than at the end
        // of the frame.
        transform.parent = transform.parent.parent;
        DestroyImmediate(gameObject);
    }
    
    //Set the size of the loadingindicator with respect to the width and height of the background
    public void SetSize( Vector3 vParentSize )
    {   
        if ( background == null )
        {
            return;
        }
        
        background.SetDimensions( (int)(vParentSize.x), (int)(vParentSize.y));
        // Despite its name this holds the smaller side. For example, 300x200 gives 200, so a wider
        // spinner is shrunk to 180x180.
        float maxDimension = vParentSize.x < vParentSize.y ? vParentSize.x : vParentSize.y;

        if(maxDimension-20 < spinner.width)
            spinner.SetDimensions((int)(maxDimension-20), (int)(maxDimension-20));

        // A z of -1 turns the spinner one full revolution every 3 seconds, repeating.
        iTween.RotateBy(spinner.gameObject,iTween.Hash("z",-1,"time",3f,"easetype","easeInOutQuad","looptype","loop"));
    }
}
