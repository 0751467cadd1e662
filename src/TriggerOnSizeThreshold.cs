using UnityEngine;

/// <summary>
/// Sits on a dimension label's squash-detection widget. horizontal picks which size of the widget
/// is measured: its width (true) or, for the height label, its height.
/// </summary>
public class TriggerOnSizeThreshold : MonoBehaviour
{
	public bool horizontal = true;
}
