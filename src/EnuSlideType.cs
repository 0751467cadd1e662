/// <summary>
/// Direction a PanelSlider moves its panel in.
/// </summary>
public enum EnuSlideType
{
	Horizontal,
	Vertical
}
