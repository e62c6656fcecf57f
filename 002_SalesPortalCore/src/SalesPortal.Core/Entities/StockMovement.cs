using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

/// <summary>
/// One stock movement (count / purchase / production / damage / sale /
/// return). Quantity is positive on every row; the kind carries the sign
/// (same convention as ShopLedgerEntry).
/// </summary>
public class StockMovement : BaseEntity
{
    public int TenantId { get; set; }

    public int ProductId { get; set; }

    // Null = the movement applies across every variant of the product;
    // set = that variant's own running balance.
    public int? ProductVariantId { get; set; }

    public StockMovementKind Kind { get; set; }

    /// <summary>
    /// Always entered as a positive number. For example, Purchase 50 then Sale 20 leaves 30. A
    /// negative Quantity would flip the sign the kind implies.
    /// </summary>
    public decimal Quantity { get; set; }

    public DateTime MovementDate { get; set; }

    /// <summary>Purchase rows' supplier.</summary>
    public string? Supplier { get; set; }

    /// <summary>
    /// Goes with Supplier on purchase rows. Other kinds leave it null.
    /// </summary>
    public string? BillNumber { get; set; }

    /// <summary>
    /// Purchase landed cost / unit; production cost / unit. Nullable
    /// even on Purchase rows.
    /// </summary>
    public decimal? Rate { get; set; }

    public string? Note { get; set; }

    /// <summary>
    /// Optional link to the field order a Sale row came from — not
    /// enforced by an FK constraint.
    /// </summary>
    public int? FieldOrderId { get; set; }

    /// <summary>
    /// Optional link to the return note a Return row came from — same
    /// not-FK-enforced stance as FieldOrderId above.
    /// </summary>
    public int? ReturnNoteId { get; set; }

    /// <summary>
    /// The user that logged the movement; null where no user applies.
    /// </summary>
    public int? RecordedByUserId { get; set; }

    public Product Product { get; set; } = null!;
}
