/*
 * Stores metallic, smoothness and normal strength for one palette swatch.
 */
using UnityEngine;

public class PaletteColor : MonoBehaviour
{
	public float metallic;
	public float smoothness;
	public float normalStrength;
	public PaletteColor()
	{
		metallic = 0.165f;
		smoothness = 0.35f;
		normalStrength = 0.75f;
	}
}
