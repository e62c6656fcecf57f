/*
 * Carries one returned product line: its product, quantity, unit price, reason and resaleability.
 */
namespace SalesPortal.Core.Interfaces;

/// <summary>
/// ProductId, Sku, Reason and ReturnReasonId may all be left null.
/// </summary>
public record ReturnLineRequest(
    int? ProductId, string? Sku, string ProductName,
    decimal Quantity, decimal UnitPrice, SalesPortal.Core.Enums.ReturnReason? Reason, bool IsResaleable,
    int? ReturnReasonId = null);
