namespace SalesPortal.Core.Enums;

/// <summary>
/// All aliases equal their target, so a switch needs one arm per value.
/// </summary>
public enum RuleAppliesTo
{
    AllShops = 1,
    ShopCategory = 2,
    Route = 3,

    // The settings screens' names for the same scopes.
    All = AllShops,
    Company = AllShops,
    Category = ShopCategory,
    Beat = Route,
    BeatPlan = Route
}
