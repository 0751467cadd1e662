/// <summary>
/// Imported with "using static" in ShapeManager.4.cs; none of its members are used in this tree.
/// </summary>
public static class PricingPlanManager
{
}
