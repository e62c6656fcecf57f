namespace SalesPortal.Core.Enums;

/// <summary>
/// Kinds of stock event in the ledger.
/// </summary>
public enum StockMovementKind
{
    /// <summary>
    /// Opening and Counted equal Count, so opening stock is recorded as a count.
    /// </summary>
    Count = 1,
    Purchase = 2,
    Production = 3,
    Damage = 4,
    Sale = 5,
    Return = 6,

    // The stock screens' names for the same kinds.
    Opening = Count,
    Counted = Count,
    StockIn = Purchase,
    Purchased = Purchase,
    DamagedOrLost = Damage,
    Delivered = Sale,
    Returned = Return
}
