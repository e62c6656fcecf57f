/*
 * Immutable records that carry product data and its nested variants into and out of the product
 * service.
 */
using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces
{
    /// <summary>
    /// Only the trailing parameters are optional, so callers can omit them and leave them null;
    /// Variants can be null or an empty list.
    /// </summary>
    public record ProductRequest(
        string Name,
        string Description,
        string ImageUrl,
        string Unit,
        string Sku,
        decimal Mrp,
        decimal DefaultDiscountPercent,
        bool IsActive,
        decimal? SellingPrice = null,
        string? HsnCode = null,
        decimal? GstRatePercent = null,
        bool? IsGstApplicable = null,
        int? CasePackSize = null,
        IReadOnlyList<ProductVariantRequest>? Variants = null);

    /// <summary>
    /// Each variant in a request carries an Id plus its own label, SKU, prices, pack size and sort
    /// order; only Unit has a default, null.
    /// </summary>
    public record ProductVariantRequest(
        int Id,
        string VariantLabel,
        string Sku,
        decimal Mrp,
        decimal? SellingPrice,
        int? CasePackSize,
        int SortOrder,
        bool IsActive,
        string? Unit = null);

    /// <summary>
    /// Has the same members in the same order as ProductVariantRequest but is a separate type.
    /// </summary>
    public record ProductVariantDto(
        int Id,
        string VariantLabel,
        string Sku,
        decimal Mrp,
        decimal? SellingPrice,
        int? CasePackSize,
        int SortOrder,
        bool IsActive,
        string? Unit = null);
}
