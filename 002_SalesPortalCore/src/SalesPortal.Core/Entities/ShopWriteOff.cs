namespace SalesPortal.Core.Entities;

/// <summary>
/// A direct, user-initiated write-off of a shop's outstanding balance.
/// A reversal is recorded on this row (IsReversed and its columns)
/// rather than deleting it, so the audit trail is never destroyed.
/// </summary>
public class ShopWriteOff : BaseEntity
{
    public int TenantId { get; set; }

    public int ShopId { get; set; }

    /// <summary>
    /// LedgerReferenceType has a ShopWriteOff value for this row and a ShopWriteOffReversal value
    /// for undoing it.
    /// </summary>
    public decimal Amount { get; set; }

    public string Reason { get; set; } = string.Empty;

    /// <summary>
    /// The business date the write-off takes effect.
    /// </summary>
    public DateTime WrittenOffAt { get; set; }

    /// <summary>
    /// Optional link back to a specific delivery this write-off settles
    /// — null for a general shop-level write-off.
    /// </summary>
    public int? DeliveryId { get; set; }

    public int WrittenOffByUserId { get; set; }

    public bool IsReversed { get; set; }

    /// <summary>
    /// ReversedAt, ReversedByUserId and ReversalReason are nullable and stay empty while IsReversed
    /// is false.
    /// </summary>
    public DateTime? ReversedAt { get; set; }

    public int? ReversedByUserId { get; set; }

    public string? ReversalReason { get; set; }

    public Tenant Tenant { get; set; } = null!;

    public Shop Shop { get; set; } = null!;

    public Delivery? Delivery { get; set; }
}
