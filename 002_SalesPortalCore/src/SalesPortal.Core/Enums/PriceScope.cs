namespace SalesPortal.Core.Enums;

/// <summary>
/// Category and ShopCategory are equal, so either name matches the same stored value.
/// </summary>
public enum PriceScope
{
    Region = 1,
    ShopCategory = 2,
    RatingBand = 3,

    /// <summary>The price screens' name for <see cref="ShopCategory"/>.</summary>
    Category = ShopCategory
}
