using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

/// <summary>
/// An explicit tenant-defined price tier for a product, scoped by
/// region, shop category or rating band. When several tiers match,
/// Priority breaks the tie (higher wins).
/// </summary>
public class ProductPrice : BaseEntity
{
    public int TenantId { get; set; }

    public int ProductId { get; set; }

    public PriceScope Scope { get; set; }

    /// <summary>
    /// Region name, category name, or rating label, depending on <see cref="Scope"/>.
    /// </summary>
    public string ScopeValue { get; set; } = string.Empty;

    /// <summary>
    /// For example, if a Region tier at priority 1 and a ShopCategory tier at priority 5 both
    /// match, the category tier's SellingPrice wins.
    /// </summary>
    public decimal SellingPrice { get; set; }

    /// <summary>
    /// A null ValidFrom or ValidTo leaves that end of the window open.
    /// </summary>
    public DateTime? ValidFrom { get; set; }

    public DateTime? ValidTo { get; set; }

    /// <summary>
    /// Tie-breaker when multiple tiers match the same product — higher
    /// value wins.
    /// </summary>
    public int Priority { get; set; }

    /// <summary>
    /// Lets a tenant keep a tier defined without it being offered.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public Product Product { get; set; } = null!;
}
