using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

/// <summary>
/// A tenant-defined reason a shop can open a return line against, so
/// a shop's own named catalogue ("Almost expired", "Damaged in
/// transit", ...) can be used instead of the fixed legacy set.
///
/// This is additive alongside ReturnNoteItem.Reason, not a replacement
/// for it — the legacy enum column keeps working unchanged.
/// </summary>
public class TenantReturnReason : BaseEntity
{
    public int TenantId { get; set; }

    /// <summary>
    /// Name defaults to empty, and SortOrder orders the tenant's list of reasons.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Default for ReturnNoteItem.IsResaleable when this reason is chosen;
    /// the user can always override it per line.
    /// </summary>
    public bool IsResaleableByDefault { get; set; }

    /// <summary>
    /// Turn a reason off rather than deleting it, because ReturnNoteItem.ReturnReasonId may still
    /// point at this row.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public int SortOrder { get; set; }

    /// <summary>
    /// Links the reason back to the legacy enum value clients may still
    /// send — null for a reason with no legacy equivalent.
    /// </summary>
    public ReturnReason? LegacyReason { get; set; }

    public Tenant Tenant { get; set; } = null!;
}
