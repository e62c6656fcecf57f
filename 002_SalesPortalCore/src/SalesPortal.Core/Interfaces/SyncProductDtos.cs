/*
 * Immutable records that carry product data for syncing: a product with its attribute pairs, its
 * scoped prices and optional variants. Positional parameters make each record's equality
 * value-based.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record SyncProductAttributeDto(string Key, string Value, int SortOrder);

/// <summary>
/// Each price applies under a PriceScope and a ScopeValue string, with an integer Priority.
/// </summary>
public record SyncProductPriceDto(PriceScope Scope, string ScopeValue, decimal SellingPrice, int Priority);

public record SyncProductVariantDto(int Id, string VariantLabel, string Sku, decimal Mrp, decimal? SellingPrice, int? CasePackSize, int SortOrder, string? Unit = null);

/// <summary>
/// Variants, Description and HsnCode default to null, so callers may omit them; a null Variants
/// list is distinct from an empty one.
/// </summary>
public record SyncProductDto(
    int Id, string Name, string Sku, string? Unit,
    decimal Mrp, decimal SellingPrice, decimal DefaultDiscountPercent, decimal GstRatePercent, bool IsGstApplicable,
    int? CasePackSize, string? ImageUrl,
    IReadOnlyList<SyncProductAttributeDto> Attributes,
    IReadOnlyList<SyncProductPriceDto> Prices,
    IReadOnlyList<SyncProductVariantDto>? Variants = null,
    string? Description = null,
    string? HsnCode = null);
