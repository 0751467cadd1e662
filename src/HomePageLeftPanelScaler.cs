using UnityEngine;

/// <summary>
/// Used to scale the clip range of the left panel on the homepage.
/// </summary>
public class HomePageLeftPanelScaler : MonoBehaviour
{
    /// <summary>
    /// The right panel. Used to get baseClipRegion info.
    /// </summary>
    public UIPanel rightPanel;

    void Start()
    {
        // The screen width is turned into the 768-high virtual resolution, minus the right panel's
        // width. For example, at 1920x1080 with a 400-wide right panel, 1920*768/1080 - 400 ≈ 965.
        UIPanel panel = gameObject.GetComponent<UIPanel>();

        // Manually calculated width of the left panel ignoring the size of the right panel.
        float calculatedWidth = Screen.width * 768 / Screen.height - rightPanel.baseClipRegion.z;

        // Check if we need to scale for 24h special hardware.
        UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
        // When the root applies a pixel adjustment, the width is rescaled by the panel's own
        // height relative to 768.
        if (root.pixelSizeAdjustment != 1f)
        {
            // Scale width up if scaling if applied.
            calculatedWidth *= panel.baseClipRegion.w / 768f;
        }

        panel.baseClipRegion = new Vector4(panel.baseClipRegion.x, panel.baseClipRegion.y, calculatedWidth, panel.baseClipRegion.w);
    }
}
