/// <summary>
/// Imported with "using static" in ShapeManager.Canvas.cs; none of its members are used in this tree.
/// </summary>
public static class PricingPlanManager
{
}
