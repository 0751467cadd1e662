// Stand-in for NGUI: UIScrollBar (a slider used as a scroll view's bar).
using UnityEngine;

public class UIScrollBar : UISlider
{
	public float barSize = 1f;
}
