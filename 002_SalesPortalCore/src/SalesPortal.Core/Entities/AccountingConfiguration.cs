using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

/// <summary>
/// Per-tenant accounting-hub settings: which accounting package they
/// run and which CSV/Excel/XML formats the import & export features
/// should speak in. One row per tenant.
/// </summary>
public class AccountingConfiguration : BaseEntity
{
    /// <summary>
    /// The defaults describe a brand-new row: Busy, CSV, import and export on, both syncs on.
    /// IsEnabled stays false, so the hub as a whole stays off until it is switched on.
    /// </summary>
    public int TenantId { get; set; }

    public AccountingProvider Provider { get; set; } = AccountingProvider.Busy;

    public AccountingFileFormat PreferredFormat { get; set; } = AccountingFileFormat.Csv;

    public bool ImportEnabled { get; set; } = true;

    public bool ExportEnabled { get; set; } = true;

    public bool SyncClients { get; set; } = true;

    public bool SyncProducts { get; set; } = true;

    /// <summary>
    /// Master switch for the accounting hub as a whole.
    /// </summary>
    public bool IsEnabled { get; set; }

    public string? Notes { get; set; }

    public Tenant Tenant { get; set; } = null!;
}
