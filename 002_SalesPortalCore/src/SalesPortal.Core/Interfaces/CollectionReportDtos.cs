/*
 * Immutable records carrying a collections report: single collection rows, a report wrapper with
 * its period, totals and voided count, and per-collector subtotals. They only hold data and
 * compute nothing.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

// One row in the collections report. Bill/Order/Reference/Notes are null when the source row has none.
public record CollectionRowDto(
    int Id,
    CollectionSource Source,
    DateTime CollectedAt,
    PaymentMode Mode,
    decimal Amount,
    int? ShopId,
    string? ShopName,
    string? ShopPhone,
    int? CollectedByUserId,
    string? CollectedByName,
    int? DeliveryId,
    string? BillNumber,
    string? OrderNumber,
    string? ReferenceNumber,
    string? Notes,
    decimal? InvoicedAmount,
    decimal ShopOutstanding,
    bool IsVoided,
    string? VoidReason);

/// <summary>
/// Totals are stored as given, so nothing here keeps them consistent with Rows.
/// </summary>
public record CollectionsDto(
    DateTime From,
    DateTime To,
    IReadOnlyList<CollectionRowDto> Rows,
    decimal Total,
    decimal CashTotal,
    decimal UpiTotal,
    decimal OnlineTotal,
    decimal ChequeTotal,
    IReadOnlyList<CollectorTotalDto> ByCollector,
    int VoidedCount);

/// <summary>
/// UserId and Name are nullable, so a subtotal may have no collector.
/// </summary>
public record CollectorTotalDto(int? UserId, string? Name, int Count, decimal Total, decimal CashTotal);
