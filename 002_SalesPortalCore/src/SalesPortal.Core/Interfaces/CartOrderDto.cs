/*
 * Immutable record summarizing one cart order; catalog, currency and total amount are nullable.
 */
namespace SalesPortal.Core.Interfaces;

public record CartOrderDto(
    int Id,
    string SalesmanName,
    string ShopName,
    string? CatalogId,
    string? Currency,
    decimal? TotalAmount,
    int ItemCount,
    DateTime CreatedAt);
