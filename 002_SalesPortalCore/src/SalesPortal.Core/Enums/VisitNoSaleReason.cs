namespace SalesPortal.Core.Enums;

/// <summary>
/// Predefined reasons a salesperson can pick when checking out of a shop
/// without taking an order. <see cref="Other"/> is always present so an
/// unanticipated reason still has somewhere to land.
/// </summary>
public enum VisitNoSaleReason
{
    /// <summary>
    /// Other is 99 so that new reasons can be added as 6 to 98 without renumbering the ones already
    /// stored.
    /// </summary>
    ShopClosed = 1,
    OwnerUnavailable = 2,
    StockSufficient = 3,
    PriceOrCredit = 4,
    WillOrderLater = 5,
    Other = 99,

    // The no-order sheet's names for the same reasons.
    OwnerNotAvailable = OwnerUnavailable,
    EnoughStock = StockSufficient
}
