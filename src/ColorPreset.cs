/*
 * Holds one colour preset: two button display colours plus per-key replacement colours.
 */
using UnityEngine;

public class ColorPreset
{
    public Color primary;
    public Color secondary;
    /// <summary>
    /// Indexed by the same position as the part's colour list, so it needs an entry for each key
    /// colour.
    /// </summary>
    public Color[] replacements;
}
