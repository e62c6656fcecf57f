using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

/// <summary>
/// Cash/cheque/UPI/online-transfer payments received directly from a
/// shop, alongside DeliveryPayment.
///
/// The ledger side of a receipt is a ShopLedgerEntry with
/// ReferenceType=ShopPayment and ReferenceId=Id rather than an FK
/// property on the entity itself.
/// </summary>
public class ShopPayment : BaseEntity
{
    public int TenantId { get; set; }

    public int ShopId { get; set; }

    /// <summary>
    /// Reuses the same enum as DeliveryPayment.
    /// </summary>
    public PaymentMode Mode { get; set; }

    /// <summary>
    /// The matching ledger entry is found through ReferenceType ShopPayment with ReferenceId equal
    /// to this row's Id, so that pairing depends on Id.
    /// </summary>
    public decimal Amount { get; set; }

    /// <summary>
    /// The date the money arrived — distinct from CreatedAt so a
    /// backdated receipt posts to its real date.
    /// </summary>
    public DateTime ReceivedAt { get; set; }

    public string? ReferenceNumber { get; set; }

    /// <summary>
    /// Optional link back to a specific delivery this payment
    /// settles — null for a general on-account receipt with no
    /// corresponding delivery.
    /// </summary>
    public int? DeliveryId { get; set; }

    public string? Notes { get; set; }

    /// <summary>
    /// The user who recorded the receipt.
    /// </summary>
    public int ReceivedByUserId { get; set; }

    public Tenant Tenant { get; set; } = null!;

    public Shop Shop { get; set; } = null!;

    public Delivery? Delivery { get; set; }

    // ── Void flag ──────────────────────────
    // Soft-delete, NOT a hard row delete: the receipt stays visible,
    // marked as voided, so the decision is auditable afterward.
    public bool IsVoided { get; set; }

    /// <summary>
    /// VoidedAt, VoidedByUserId and VoidReason are nullable and stay empty while IsVoided is false.
    /// A void has its own offsetting ledger reference, ShopPaymentReversal.
    /// </summary>
    public DateTime? VoidedAt { get; set; }

    public int? VoidedByUserId { get; set; }

    public string? VoidReason { get; set; }
}
