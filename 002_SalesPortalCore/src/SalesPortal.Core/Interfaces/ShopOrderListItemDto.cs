/*
 * Holds one order's summary: status, dates, placing user, money totals and item count, with
 * optional delivery fields; the detail record wraps it for reference and notes.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// The last four parameters default to null, so callers without delivery or user data can omit
/// them.
/// </summary>
public record ShopOrderListItemDto(
    int Id,
    string OrderNumber,
    string? BillNumber,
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
    DateTime? ScheduledDate = null,
    SalesPortal.Core.Enums.DeliveryStatus? DeliveryStatus = null,
    string? DeliveryPersonName = null,
    int? PlacedByUserId = null);
