namespace SalesPortal.Core.Enums;

/// <summary>
/// Aliases share a value, so a switch arm for one matches both.
/// </summary>
public enum FieldOrderStatus
{
    Draft = 1,
    Placed = 2,
    Approved = 3,
    Dispatched = 4,
    Delivered = 5,
    Cancelled = 6,

    /// <summary>The order screens' name for <see cref="Dispatched"/>: it has left with the van.</summary>
    OutForDelivery = Dispatched
}
