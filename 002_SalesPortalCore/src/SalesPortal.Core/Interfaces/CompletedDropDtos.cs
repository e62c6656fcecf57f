using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// One delivered order's closed-out view: what was billed, the value returned,
/// what was collected and what is still owed.
/// </summary>
public record CompletedDropDto(
    int DeliveryId,
    int FieldOrderId,
    string ShopName,
    string? ShopPhone,
    string? ShopAddress,
    string? BillNumber,
    string? OrderNumber,
    DeliveryStatus Status,
    DateTime? DeliveredAt,
    decimal Billed,
    decimal ReturnedValue,
    decimal Collected,
    decimal StillOwed,
    string? DeliveryPersonName = null);

/// <summary>
/// One ordered item on a drop, with the returned quantity carried next to the ordered quantity; the
/// reason fields are nullable.
/// </summary>
public record DropLineDto(
    int FieldOrderItemId,
    string ProductName,
    string? VariantLabel,
    decimal Quantity,
    decimal LineTotal,
    decimal ReturnedQuantity,
    int? ReturnReasonId,
    string? ReasonName,
    bool IsResaleable);

/// <summary>
/// One payment collected on a drop; ReferenceNumber may be null.
/// </summary>
public record DropPaymentDto(
    PaymentMode Mode,
    decimal Amount,
    string? ReferenceNumber);
