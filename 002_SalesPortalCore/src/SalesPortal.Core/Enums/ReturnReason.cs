namespace SalesPortal.Core.Enums;

/// <summary>
/// Legacy fixed reason set, superseded by tenant-defined return
/// reasons. Kept because existing rows and clients still use these
/// values.
/// </summary>
public enum ReturnReason
{
    /// <summary>
    /// These numbers are shared with TenantReturnReason.LegacyReason and ReturnNoteItem.Reason, so
    /// keep them stable.
    /// </summary>
    Expired = 1,
    Damaged = 2,
    Rejected = 3,
    WrongItem = 4,
    ShortSupply = 5
}
