/*
 * Immutable record describing one payment received from a shop, with optional delivery and bill
 * links and void details.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Positional record, so two instances with equal field values compare equal.
/// </summary>
public record ShopPaymentDto(
    int Id,
    int ShopId,
    string ShopName,
    PaymentMode Mode,
    decimal Amount,
    DateTime ReceivedAt,
    string? ReferenceNumber,
    int? DeliveryId,
    string? BillNumber,
    string? Notes,
    string ReceivedByName,
    bool IsVoided,
    DateTime? VoidedAt,
    string? VoidedByName,
    string? VoidReason
);
