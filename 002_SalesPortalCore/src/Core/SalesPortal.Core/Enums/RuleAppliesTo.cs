namespace SalesPortal.Core.Enums;

public enum RuleAppliesTo
{
    AllShops = 1,
    ShopCategory = 2,
    Route = 3
}
