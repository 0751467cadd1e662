/*
 * Lays module buttons out in a horizontal row around the focused one and shrinks each background
 * as it moves from the centre.
 */
using UnityEngine;

public class Swiper : MonoBehaviour {
    public GameObject[] moduleButtons;
    private Transform[] buttonBackgrounds;
    public int moduleWithFocus = 0;
	private float maxYScale;
    public float minYScale = 0;
    private float gapBetweenModules = 230f;


    // Use this for initialization
    void Awake () {
        buttonBackgrounds = new Transform[moduleButtons.Length];
        for (int i = 0; i < moduleButtons.Length; i++)
            buttonBackgrounds[i] = moduleButtons[i].transform.Find("Background");

        // The first background's y scale is the full size for a centred button.
        maxYScale = buttonBackgrounds[0].transform.localScale.y;
        InitialSetPositions();
    }

    void InitialSetPositions()
    {
        for(int i=0;i < moduleButtons.Length; i++)
        {
            float xPos = 0f;
            if(i > moduleWithFocus)
                xPos = (i - moduleWithFocus) * gapBetweenModules;
            else if(i < moduleWithFocus)
                xPos = -(moduleWithFocus - i) * gapBetweenModules;

            // Wraps one neighbour around the row; for example, four buttons with focus 0 get x
            // values of 0, 230, 460 and -230.
            if (moduleWithFocus == 0 && (i == moduleButtons.Length - 1))
                xPos = -gapBetweenModules;
            else if (moduleWithFocus == moduleButtons.Length - 1 && i == 0)
                xPos = gapBetweenModules;

            moduleButtons[i].transform.localPosition = new Vector3(xPos,0,0);
        }
    }
	
	// Update is called once per frame
	void Update () {
		for(int i=0;i < moduleButtons.Length; i++)
        {
            float newX = moduleButtons[i].transform.localPosition.x;
            if (newX < 0) newX = -newX;
		
			Vector3 scale = buttonBackgrounds[i].transform.localScale;

            // Both axes shrink by |x|/1.5, so a button 230 to either side ends up about 153 below
            // full scale.
            scale.y = maxYScale - newX / 1.5f;
			
			scale.x = maxYScale - newX / 1.5f;
			
			buttonBackgrounds[i].transform.localScale = scale;
        }
	
	}
}
