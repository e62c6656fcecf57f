using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

/// <summary>
/// Cash/UPI/cheque collected at the delivery door. A Delivery can
/// collect more than one (e.g. advance + balance on the same visit),
/// hence a collection rather than fields on Delivery itself.
/// </summary>
public class DeliveryPayment : BaseEntity
{
    public int TenantId { get; set; }

    public int DeliveryId { get; set; }

    public PaymentMode Mode { get; set; }

    /// <summary>
    /// Summing Amount over a delivery's payments gives the total collected there. For example, an
    /// advance of 500 plus a balance of 1500 gives 2000.
    /// </summary>
    public decimal Amount { get; set; }

    public string? ReferenceNumber { get; set; }

    public DateTime CollectedAt { get; set; }

    public Guid? ClientRefId { get; set; }

    public Tenant Tenant { get; set; } = null!;

    public Delivery Delivery { get; set; } = null!;
}
