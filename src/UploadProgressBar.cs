/*
 * Drives an upload progress indicator built from a row of dot objects, animating dots in as the
 * progress value rises. Clicks on an optional cancel button are forwarded to the onCancelClicked
 * event. The sliderValue setter does the visual work, ResetBar clears it, and DeleteMe detaches
 * and destroys the bar.
 */
using System;
using UnityEngine;

public class UploadProgressBar : MonoBehaviour
{
    public delegate void CancelClickedDelegate();
    
    public UISlider slider;

    public GameObject[] loadingDots;
    
    public UILabel label;

    public UISprite backgroundOverlay;
    
    public GameObject cancelButton;
    
    private float _value;
    
    private float _lastValue;
    
    public event UploadProgressBar.CancelClickedDelegate onCancelClicked;

    public float sliderValue
    {
        get
        {
            return this._value;
        }
        set
        {
            this._value = Mathf.Clamp01(value);
            // Dots are recomputed only when the value has moved more than 0.1 since the last
            // recorded update, which is stored at the end of this block.
            if (Math.Abs(this._value - this._lastValue) > 0.1f)
            {
                // With 5 dots and a value of 0.5, floor(2.5)+1 gives 3, so dots 0 to 2 count as
                // shown. The +1 means at least one dot is shown.
                int dotsToShow = Mathf.FloorToInt(this._value * (float)this.loadingDots.Length) + 1;
                for (int i = 0; i < this.loadingDots.Length; i++)
                {
                    // Dots that are already active are skipped, so a shown dot is not animated
                    // again. ScaleBack returns a dot to normal size when the 1.3x scale finishes.
                    if (!this.loadingDots[i].activeSelf)
                    {
                        this.loadingDots[i].SetActive(i < dotsToShow);
                        iTween.ScaleTo(this.loadingDots[i], iTween.Hash(new object[]
                        { 
                            "scale", Vector3.one * 1.3f, "time", 0.75f, "easetype", "easeOutBack", "oncomplete", "ScaleBack", "oncompleteparams", this.loadingDots[i], 
                            "oncompletetarget", base.gameObject 
                        }));
                    }
                }
                this._lastValue = this._value;
            }
        }
    }
    
    public void Awake()
    {
        if (this.cancelButton != null)
        {
            UIEventListener uieventListener = UIEventListener.Get(this.cancelButton);
            uieventListener.onClick = (UIEventListener.VoidDelegate)Delegate.Combine(uieventListener.onClick, new UIEventListener.VoidDelegate(this.OnCancelButtonClicked));
        }
    }
    
    private void ScaleBack(GameObject dot)
    {
        iTween.ScaleTo(dot, iTween.Hash(new object[]{ "scale", Vector3.one, "time", 0.5f }));
    }
    
    public void OnCancelButtonClicked(GameObject go)
    {
        if (this.onCancelClicked != null)
        {
            this.onCancelClicked();
        }
    }
    
    public void DeleteMe()
    {
        iTween.Stop(base.gameObject);
        base.transform.parent = base.transform.parent.parent;
        UnityEngine.Object.DestroyImmediate(base.gameObject);
    }
    
    public void ResetBar()
    {
        // Zeroing the value alone hides no dots, because the setter only touches inactive ones, so
        // each dot is turned off here.
        this.sliderValue = 0f;
        foreach (GameObject dot in this.loadingDots)
        {
            dot.SetActive(false);
        }
    }
}
