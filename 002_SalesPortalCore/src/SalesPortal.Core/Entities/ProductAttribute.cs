namespace SalesPortal.Core.Entities;

/// <summary>
/// A freeform spec row shown on the product detail page — "Material",
/// "Warranty", whatever each business cares to list.
/// </summary>
public class ProductAttribute : BaseEntity
{
    public int TenantId { get; set; }

    public int ProductId { get; set; }

    public string Key { get; set; } = string.Empty;

    public string? Value { get; set; }

    /// <summary>
    /// Orders the spec rows on the product page. Key defaults to empty and Value may be null.
    /// </summary>
    public int SortOrder { get; set; }

    public Product Product { get; set; } = null!;
}
