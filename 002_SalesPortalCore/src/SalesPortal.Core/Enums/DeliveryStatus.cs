namespace SalesPortal.Core.Enums;

/// <summary>
/// Aliases share values. An implicit value after an alias could collide, so Cancelled is given its
/// value explicitly.
/// </summary>
public enum DeliveryStatus
{
    Pending = 1,
    OutForDelivery = 2,
    Delivered = 3,
    Failed = 4,
    PartiallyDelivered = 5,

    // The app's names for the same states.
    InTransit = OutForDelivery,
    Completed = Delivered,
    PartlyDelivered = PartiallyDelivered,
    PartDelivered = PartiallyDelivered,

    /// <summary>Called off before it went out; finished, so it can no longer be moved.</summary>
    Cancelled = 6
}
