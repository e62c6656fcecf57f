using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

/// <summary>
/// A shop's return. ShopId is required, while DeliveryId and FieldOrderId may each be null when the
/// note isn't tied to that source.
/// </summary>
public class ReturnNote : BaseEntity
{
    public int TenantId { get; set; }

    public int ShopId { get; set; }

    public int? DeliveryId { get; set; }

    public int? FieldOrderId { get; set; }

    /// <summary>
    /// A new note starts Pending. ApprovedByUserId, ApprovedAt and RejectionReason are nullable and
    /// stay empty until they are set.
    /// </summary>
    public ReturnStatus Status { get; set; } = ReturnStatus.Pending;

    /// <summary>
    /// Legacy fixed short-code set — nullable because a note recorded
    /// with a tenant-defined reason may have no legacy equivalent.
    /// </summary>
    public ReturnReason? Reason { get; set; }

    /// <summary>
    /// TotalAmount is stored alongside Items rather than computed in this class.
    /// </summary>
    public decimal TotalAmount { get; set; }

    public string? Notes { get; set; }

    public DateTime ReturnedAt { get; set; }

    /// <summary>
    /// True when the note was raised while handling a delivery.
    /// </summary>
    public bool RaisedAtDelivery { get; set; }

    public int? ApprovedByUserId { get; set; }

    public DateTime? ApprovedAt { get; set; }

    public string? RejectionReason { get; set; }

    public CaptureMode CaptureMode { get; set; } = CaptureMode.Online;

    public Guid? ClientRefId { get; set; }

    public DateTime? SyncedAt { get; set; }

    public Tenant Tenant { get; set; } = null!;

    public Shop Shop { get; set; } = null!;

    public Delivery? Delivery { get; set; }

    public FieldOrder? FieldOrder { get; set; }

    public User? ApprovedByUser { get; set; }

    public ICollection<ReturnNoteItem> Items { get; set; } = new List<ReturnNoteItem>();
}

public class ReturnNoteItem : BaseEntity
{
    public int TenantId { get; set; }

    public int ReturnNoteId { get; set; }

    /// <summary>
    /// ProductId is nullable, so ProductName and Sku carry the line's identity when no product row
    /// is linked.
    /// </summary>
    public int? ProductId { get; set; }

    public string? Sku { get; set; }

    public int? FieldOrderItemId { get; set; }

    public string ProductName { get; set; } = string.Empty;

    public decimal Quantity { get; set; }

    public decimal UnitPrice { get; set; }

    public decimal LineTotal { get; set; }

    /// <summary>
    /// Legacy fixed short-code set — retained so a return line entered
    /// without a tenant-defined reason still round-trips unchanged. New
    /// rows prefer <see cref="ReturnReasonId"/>.
    /// </summary>
    public ReturnReason? Reason { get; set; }

    /// <summary>
    /// The tenant-defined reason this line was returned against —
    /// nullable so a row with only a legacy <see cref="Reason"/> still
    /// makes sense.
    /// </summary>
    public int? ReturnReasonId { get; set; }

    /// <summary>
    /// ReasonName is a text copy of the reason's name on the line. Reason, ReturnReasonId and
    /// ReasonName may all be null at once.
    /// </summary>
    public string? ReasonName { get; set; }

    /// <summary>
    /// True → the returned goods on this line can be sold again.
    /// </summary>
    public bool IsResaleable { get; set; }

    public ReturnNote ReturnNote { get; set; } = null!;

    public Product? Product { get; set; }

    public TenantReturnReason? TenantReason { get; set; }
}
