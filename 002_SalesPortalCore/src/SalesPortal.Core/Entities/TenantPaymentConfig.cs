/*
 * Per-tenant UPI payee details, the VPA and payee name, plus a switch turning UPI on.
 */
namespace SalesPortal.Core.Entities;

public class TenantPaymentConfig : BaseEntity
{
    public int TenantId { get; set; }

    public string? UpiVpa { get; set; }

    public string? PayeeName { get; set; }

    public bool IsUpiEnabled { get; set; }

    public Tenant Tenant { get; set; } = null!;
}
