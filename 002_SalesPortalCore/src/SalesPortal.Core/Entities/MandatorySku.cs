using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

/// <summary>
/// A product a tenant wants carried/recommended within a given shop
/// segment (all shops, a specific category, or a route) over an
/// optional date window.
/// </summary>
public class MandatorySku : BaseEntity
{
    public int TenantId { get; set; }

    public int ProductId { get; set; }

    public RuleAppliesTo AppliesTo { get; set; } = RuleAppliesTo.AllShops;

    /// <summary>
    /// Category name or route name when <see cref="AppliesTo"/> is
    /// ShopCategory or Route; null for AllShops.
    /// </summary>
    public string? AppliesToValue { get; set; }

    /// <summary>
    /// Decimal, so a fractional minimum is allowed. It defaults to 0 until one is given.
    /// </summary>
    public decimal MinQuantity { get; set; }

    /// <summary>
    /// Human-readable nudge shown to the salesperson when the order
    /// falls short — e.g. "Carry 10 units of this brand".
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// Defaults to Advisory, and Warn is the only other mode.
    /// </summary>
    public MandatorySkuMode Mode { get; set; } = MandatorySkuMode.Advisory;

    /// <summary>
    /// Either ValidFrom or ValidTo may be null, which leaves that end of the window open.
    /// </summary>
    public DateTime? ValidFrom { get; set; }

    public DateTime? ValidTo { get; set; }

    public bool IsActive { get; set; } = true;

    public Tenant Tenant { get; set; } = null!;

    public Product Product { get; set; } = null!;
}
