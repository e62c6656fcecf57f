namespace SalesPortal.Core.Entities;

/// <summary>
/// A sellable variant of a product, kept as a flat list under one parent.
/// SellingPrice here overrides the parent's price when a variant is chosen.
/// </summary>
public class ProductVariant : BaseEntity
{
    public int TenantId { get; set; }

    public int ProductId { get; set; }

    /// <summary>
    /// Human label, e.g. "Silver enamel".
    /// </summary>
    public string VariantLabel { get; set; } = string.Empty;

    public string? Unit { get; set; }

    /// <summary>
    /// Optional stock-keeping code.
    /// </summary>
    public string? Sku { get; set; }

    /// <summary>
    /// Every variant carries its own Mrp.
    /// </summary>
    public decimal Mrp { get; set; }

    /// <summary>
    /// Null means no override, so the parent's price applies. When set, it replaces the parent's
    /// price for this variant.
    /// </summary>
    public decimal? SellingPrice { get; set; }

    public int? CasePackSize { get; set; }

    public int SortOrder { get; set; }

    public bool IsActive { get; set; } = true;

    public Product Product { get; set; } = null!;
}
