/*
 * Reports a stock quantity for a product, or for one of its variants when the variant id is set,
 * along with display labels.
 */
using SalesPortal.Core.Entities;
using SalesPortal.Core.Pagination;

namespace SalesPortal.Core.Interfaces;

public record StockBalanceDto(
    int ProductId,
    int? ProductVariantId,
    string ProductName,
    string? VariantLabel,
    string? Unit,
    string? Sku,
    decimal Quantity,
    DateTime? LastMovementDate);
