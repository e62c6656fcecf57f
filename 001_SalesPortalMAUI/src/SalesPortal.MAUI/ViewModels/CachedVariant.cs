/*
 * A record holding one variant's label, SKU, prices, pack size, sort order and unit.
 */
namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// SellingPrice and CasePackSize may be null, and Unit defaults to null when omitted.
/// </summary>
public record CachedVariant(
    int Id, string? VariantLabel, string? Sku, decimal Mrp, decimal? SellingPrice, int? CasePackSize, int SortOrder,
    string? Unit = null);
