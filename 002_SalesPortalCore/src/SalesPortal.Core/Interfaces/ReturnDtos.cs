/*
 * Data shapes for product returns: a request that creates one with its lines, and a per-line view
 * with quantities, prices and reason.
 */
namespace SalesPortal.Core.Interfaces;

using SalesPortal.Core.Enums;

public record CreateReturnRequest(
    Guid ClientRefId,
    int ShopId,
    int? DeliveryId,
    int? FieldOrderId,
    ReturnReason? Reason,
    DateTime ReturnedAt,
    string? Notes,
    IReadOnlyList<ReturnLineRequest> Items);

/// <summary>
/// The last two members default to null, so callers may leave them out.
/// </summary>
public record ReturnLineDto(
    int Id,
    int? ProductId,
    string Sku,
    string ProductName,
    decimal Quantity,
    decimal UnitPrice,
    decimal LineTotal,
    ReturnReason? Reason,
    bool IsResaleable,
    int? ReturnReasonId = null,
    string? ReasonName = null);
