using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

/// <summary>
/// One immutable row of a shop's invoice/payment/credit-note/adjustment
/// history. Polarity convention used everywhere: positive Amount
/// increases what the shop owes (invoices, debits/adjustments); negative
/// Amount decreases it (payments, credit notes) — outstanding balance is
/// therefore just a straight <c>SUM(Amount)</c>.
/// </summary>
public class ShopLedgerEntry : BaseEntity
{
    public int TenantId { get; set; }

    public int ShopId { get; set; }

    public LedgerEntryType EntryType { get; set; }

    /// <summary>
    /// The sign matters here. For example, an invoice of +1000, a payment of -400 and a credit note
    /// of -100 give an outstanding balance of 500. A payment written as positive would raise the
    /// balance instead.
    /// </summary>
    public decimal Amount { get; set; }

    /// <summary>
    /// The business date the money event happened — distinct from
    /// CreatedAt/ModifiedAt so a backdated offline sale syncs onto its
    /// real date rather than the day the phone reconnected.
    /// </summary>
    public DateTime EntryDate { get; set; }

    /// <summary>
    /// Manual is 0, so an unset ReferenceType reads as Manual.
    /// </summary>
    public LedgerReferenceType ReferenceType { get; set; }

    /// <summary>
    /// Id into whatever table <see cref="ReferenceType"/> names — no
    /// polymorphic FK constraint is possible with plain ints, so this
    /// is stored verbatim and joined manually where needed.
    /// </summary>
    public int? ReferenceId { get; set; }

    public string? Notes { get; set; }

    public Tenant Tenant { get; set; } = null!;

    public Shop Shop { get; set; } = null!;
}
