using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Per-order shape for the admin Order Book list. Enough to render a
/// compact row AND to drive the open-order detail modal — shop details,
/// value + tax breakdown, placer, placed-at, and notes — without a
/// second round-trip per click.
/// </summary>
public record OrderBookItemDto(
    int Id,
    int? ShopId,
    string? ShopName,
    string? ShopAddress,
    string OrderNumber,
    string BillNumber,
    FieldOrderStatus Status,
    DateTime PlacedAt,
    DateTime? DeliveryDate,
    string PlacedByName,
    decimal SubTotal,
    decimal DiscountAmount,
    decimal GstAmount,
    decimal TotalAmount,
    int ItemCount,
    string? Notes,
    // Planned delivery day (when the order is OutForDelivery).
    DateTime? ScheduledDate = null,
    // Dispatch lifecycle checkpoint.
    DeliveryStatus? DeliveryStatus = null,
    // Delivery person's display name (null when not assigned).
    string? DeliveryPersonName = null,
    // Id of the system user who actually entered the order.
    int? PlacedByUserId = null
);

/// <summary>
/// Collection shape for the admin order book list.
/// </summary>
public record OrderBookDto(
    IReadOnlyList<OrderBookItemDto> Orders,
    int Count,
    decimal TotalValue,
    decimal PendingValue,
    // True when the row set was capped.
    bool Truncated
);
