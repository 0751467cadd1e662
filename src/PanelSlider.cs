using UnityEngine;

/// <summary>
/// This slides an NGUI panel along one axis, stepping further each frame, then snaps it exactly
/// onto a precomputed target. A call made mid-slide reverses the direction instead of starting a
/// new slide.
/// </summary>
public class PanelSlider : MonoBehaviour {
	
	public bool isSlideIn;
	public bool currentlySliding;
	public float slideSpeed = 0.1f;
	public float slideVerticalVelocity;
	public float slideHorizontalVelocity;
	public EnuSlideType slideType;
	
	private Vector3 moveVector = Vector3.zero;
	private bool isSlide = false;
	public float slideButtonHeight;
	public float slideButtonWidth;
	private float termenalVelocity;
	
	public Collider panelCollider;
	
	//This value records the end position of the slide
	private Vector3 basePosition;

	private bool initialSlideInState;
	
	//In multiple choice panels, only one should be visible at once, so we use this reference for grouping
	public GameObject hideButton;

	//This value is used to end slide in the correct position. It could be problem if the the position isn't a power of 2
	private Vector3 accuratePosition = Vector3.zero;

    public static bool bottomPanelVisible = false;

	/// <summary>
	/// This is true when the slide state differs from the one captured in Start, so it depends on
	/// Start having run.
	/// </summary>
	public bool IsVisible
	{
		get
		{
			//Isn't in the same state it started, that means it's open
			return !(initialSlideInState == isSlideIn);
		}
	}



	void Start ()
	{
		initialSlideInState = isSlideIn;
	}


	void Update()
	{	
		if (isSlide)
		{
			if (slideType == EnuSlideType.Vertical)
			{
				SlideVertical();
			}
			else
			{
				SlideHorizontal();
			}
		}
	}

    /// <summary>
    /// The travel distance is the widget bounds minus the button size, so the button stays on
    /// screen when the panel is retracted.
    /// </summary>
    public void StartSliding()
    {
        currentlySliding = true;

        //Get size of object
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(transform);


        //Close multiple choice panels, that have the same virtual button, before we open one (Rotation or deform)
        if (hideButton)
        {
            // This is checked before the state changes, so "not visible" here means the panel is
            // about to open and becomes the single visible panel of its group.
            if (!IsVisible)
            {
                GenericEventHandler.Instance.visiblePanel = this;
            }
            else if (GenericEventHandler.Instance.visiblePanel == this)
            {
                GenericEventHandler.Instance.visiblePanel = null;
            }
        }


        //Slide-Out types (Sublevel Menus), must substitute the values with their opened type values
        if (!isSlide)
        {
            //Set position for the 1st Sublevel Menu
            basePosition = transform.localPosition;


            //Vertical Slider
            if (slideType == EnuSlideType.Vertical)
            {
                //Get Movement velocity
                slideVerticalVelocity = bounds.size.y - slideButtonHeight;

                //Used to end Sublevel Menu movement at 1st preset level

                //SlideIn
                if (isSlideIn)
                {
                    // The target is taken from the starting position before any movement, so the
                    // snap at the end always lands a fixed distance away, whatever speed the
                    // frames reach.
                    accuratePosition = 
                        new Vector3(transform.localPosition.x, transform.localPosition.y + slideVerticalVelocity, transform.localPosition.z);
                }
                else //SlideOut
                {
                    accuratePosition = 
                        new Vector3(transform.localPosition.x, transform.localPosition.y - slideVerticalVelocity, transform.localPosition.z);
                }
            }

            //Horizontal Slider  
            else
            {
                slideHorizontalVelocity = bounds.size.x - slideButtonWidth;


                if (isSlideIn)
                {
                    accuratePosition = 
                        new Vector3(transform.localPosition.x + slideHorizontalVelocity, transform.localPosition.y, transform.localPosition.z);
                }
                else
                {
                    accuratePosition = 
                        new Vector3(transform.localPosition.x - slideHorizontalVelocity, transform.localPosition.y, transform.localPosition.z);
                }
            }

        }
        else
        {
            //Invert detection
            isSlideIn = !isSlideIn;

            // Restarting the acceleration from zero means a reversed slide covers the remaining
            // distance slowly first, instead of carrying the speed of the interrupted slide.
            termenalVelocity = 0;				//To check if we've gone off target
            if (!isSlideIn)
            {
                // Swapping makes basePosition always hold the resting position of the slid-in
                // state, so both branches below can measure the distance still to cover from it.
                Vector3 temp = accuratePosition;
                accuratePosition = basePosition;
                basePosition = temp;
            }

            if (slideType == EnuSlideType.Vertical)
            {

                if (isSlideIn)
                {
                    // Slide-in here only has to return to basePosition, so its distance is the gap
                    // already covered, not the full travel.
                    slideVerticalVelocity = Mathf.Abs(basePosition.y - transform.localPosition.y);
                    accuratePosition = new Vector3(basePosition.x, basePosition.y, basePosition.z);
                }
                else
                {
                    // On reversal the distance is the full travel minus what was already covered.
                    // For example, with a 300 high panel, a 40 high button and 100 covered, 300 -
                    // 40 - 100 = 160 remains.
                    slideVerticalVelocity = bounds.size.y - slideButtonHeight - Mathf.Abs(basePosition.y - transform.localPosition.y);
                    accuratePosition = new Vector3(basePosition.x, basePosition.y - (bounds.size.y - slideButtonHeight), basePosition.z);
                }
            }
            else
            {
                if (isSlideIn)
                {
                    slideHorizontalVelocity = Mathf.Abs(basePosition.x - transform.localPosition.x);
                    accuratePosition = new Vector3(basePosition.x, basePosition.y, basePosition.z);
                }
                else
                {
                    slideHorizontalVelocity = bounds.size.x - slideButtonWidth - Mathf.Abs(basePosition.x - transform.localPosition.x);
                    accuratePosition = new Vector3(basePosition.x - (bounds.size.x - slideButtonWidth), basePosition.y, basePosition.z);
                }
            }
        }
        isSlide = true;
    }



	private void SlideVertical()
	{
		//Calc movement using a vertical velocity
		moveVector = new Vector3(0, slideSpeed + termenalVelocity, 0);
		if(isSlideIn)
		{
			transform.localPosition += moveVector;
		}
		else
		{
			transform.localPosition -= moveVector;
		}
		//Increase velocity for animation
		termenalVelocity += moveVector.y;
		
		//Check if the slide distance has been covered
		if(termenalVelocity > slideVerticalVelocity)
		{
			isSlide = false;
			termenalVelocity = 0;
			slideVerticalVelocity = 0;

			//Correct possible position mismatch due to the velocity of the slide
			transform.localPosition = accuratePosition;
			accuratePosition = Vector3.zero;

            // The flag only flips once the slide ends, so during a slide it still shows the
            // starting direction that the movement above uses.
            isSlideIn = !isSlideIn;


            // This runs after the flip, so listeners get the state the panel has just reached.
            EventDelegatemanager.PanelScroller(gameObject, isSlideIn);

            PanelSlideFinished();
		}
	}



	private void SlideHorizontal()
	{
		//Calc movement using a horizontal velocity
		moveVector = new Vector3(slideSpeed + termenalVelocity, 0, 0);
		if(isSlideIn)
		{
			transform.localPosition += moveVector;
		}
		else
		{
			transform.localPosition -= moveVector;
		}
		//Increase velocity for animation
		termenalVelocity += moveVector.x;
		
		//Check if the slide distance has been covered
		if(termenalVelocity > slideHorizontalVelocity)
		{
			isSlide = false;
			termenalVelocity = 0;
			slideVerticalVelocity = 0;
			slideHorizontalVelocity = 0;
			
			//Correct possible position mismatch due to the velocity of the slide
			transform.localPosition = accuratePosition;
			accuratePosition = Vector3.zero;
			
			
			isSlideIn = !isSlideIn;




            EventDelegatemanager.PanelScroller(gameObject, isSlideIn);

            PanelSlideFinished();
		}
	}



    private void PanelSlideFinished()
    {
        currentlySliding = false;

        // captureString is computed here but never read further on.
        string captureString = ReferenceManagerSplash.Instance.editorShapesCamera != null &&
                          ReferenceManagerSplash.Instance.editorShapesCamera.enabled ? "Editor" : "Browser";


        // This matches the panel's GameObject name, so renaming a panel in the scene changes
        // whether this block runs.
        if (gameObject.name.Contains("SlidePanel"))
        {
            ReferenceManagerStart.Instance.SetColourColliderState(true);

            if (this == ReferenceManagerStart.Instance.slidePanelVoxel)
            {
                ReferenceManagerStart.Instance.blockSizePanel.SetActive(isSlideIn);
            }
        }

        bottomPanelVisible = false;
    }

    public void ForceHide()
    {

        // Sending OnClick to the button makes it go through the same toggle path as a user tap,
        // and an inactive button is skipped.
        if (hideButton && hideButton.activeInHierarchy)
        {
            hideButton.SendMessage("OnClick");
        }
    }
}
