using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

/// <summary>
/// Links a local Client/Product to its id in the external accounting
/// package, so re-imports don't have to rely on name matching.
/// </summary>
public class AccountingSyncMapping : BaseEntity
{
    public int TenantId { get; set; }

    /// <summary>
    /// EntityType decides which table LocalId points into. The same LocalId number can therefore
    /// appear twice for one provider, once as a Client and once as a Product.
    /// </summary>
    public AccountingProvider Provider { get; set; }

    public AccountingEntityType EntityType { get; set; }

    /// <summary>
    /// Local Client.Id or Product.Id, depending on <see cref="EntityType"/>.
    /// </summary>
    public int LocalId { get; set; }

    /// <summary>
    /// The row's id or code as the accounting package sees it.
    /// </summary>
    public string? ExternalRef { get; set; }

    /// <summary>
    /// Stable match key both sides compare against on re-import.
    /// </summary>
    public string MatchKey { get; set; } = string.Empty;

    public DateTime? LastImportedAt { get; set; }

    public DateTime? LastExportedAt { get; set; }

    public Tenant Tenant { get; set; } = null!;
}
