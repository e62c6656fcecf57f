using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// The shop balance ledger. Every money and stock move on
/// a shop's account funnels through this one service: how many cases a shop
/// owes, what a delivery or a payment does to that balance, and how much of
/// its credit limit is left. The WhatsApp payment link is built on
/// top of it, not parallel to it.
/// </summary>
public interface IShopLedgerService
{
    // -- Balances ---------------------------------------------------------

    /// <summary>A shop's outstanding balance and credit headroom.</summary>
    Task<ShopBalanceDto> GetBalanceAsync(int tenantId, int shopId, CancellationToken ct);

    /// <summary>Outstanding balances for many shops at once (dashboard, drill-in).</summary>
    Task<IReadOnlyDictionary<int, decimal>> GetBalancesAsync(int tenantId, IReadOnlyCollection<int> shopIds, CancellationToken ct);

    /// <summary>Shops that owe, worst first. <paramref name="onlyOverLimit"/> keeps them past their credit limit only.</summary>
    Task<IReadOnlyList<ShopBalanceDto>> GetOutstandingShopsAsync(int tenantId, bool onlyOverLimit, CancellationToken ct);

    /// <summary>
    /// Outstanding balances rolled up by route for the collections view. Each call is scoped to one
    /// tenant, like every other member, and takes no shop filter.
    /// </summary>
    Task<IReadOnlyList<OutstandingGroupDto>> GetOutstandingByRouteAsync(int tenantId, CancellationToken ct);

    /// <summary>
    /// The same roll-up as GetOutstandingByRouteAsync, grouped by salesperson instead of by route.
    /// It returns the same group shape, so callers can render either grouping with one view.
    /// </summary>
    Task<IReadOnlyList<OutstandingGroupDto>> GetOutstandingBySalespersonAsync(int tenantId, CancellationToken ct);

    // -- Statement --------------------------------------------------------

    /// <summary>The shop's full account with running balance - the screen that answers "what do they owe and how is it calculated".</summary>
    Task<ShopStatementDto> GetStatementAsync(int tenantId, int shopId, DateTime? from, DateTime? to, CancellationToken ct);

    // -- Triggers: the statement entries are produced by the business actions ---

    /// <summary>
    /// Posts a delivery's consignment to the shop's account. Reached when a
    /// driver verifies cases on the Deliveries tab - not when the order is
    /// dispatched, because that can be cancelled with nothing to return.
    /// Idempotent: posted once, never twice.
    /// </summary>
    Task PostDeliveryAsync(int tenantId, int deliveryId, CancellationToken ct);

    /// <summary>
    /// Records a payment against the shop's account, optionally against a
    /// specific invoice. Returns the payment id. <paramref name="request"/> is
    /// the same shape the extension will send, so the payment link does not have to
    /// translate.
    /// </summary>
    Task<int> RecordPaymentAsync(int tenantId, RecordShopPaymentRequest request, int userId, CancellationToken ct);

    /// <summary>
    /// Voids a payment: writes a reversing entry rather than deleting, so the
    /// statement still shows "received, then undone". Allowed only within 24 h
    /// of posting. Returns false when it is too old or already voided.
    /// </summary>
    Task<bool> VoidPaymentAsync(int tenantId, int paymentId, string reason, int userId, CancellationToken ct);

    /// <summary>
    /// A shop's payment history, scoped by tenant as well as shop, so a shop id from another tenant
    /// yields nothing of that shop's. VoidPaymentAsync writes a reversing entry rather than
    /// deleting, so a payment voided through it is not removed from the shop's records.
    /// </summary>
    Task<IReadOnlyList<ShopPaymentDto>> GetPaymentsAsync(int tenantId, int shopId, CancellationToken ct);

    /// <summary>Payments dated on one day - the reconciliation check against cash and transfers actually received.</summary>
    Task<IReadOnlyList<ShopPaymentDto>> GetPaymentsForDateAsync(int tenantId, DateTime date, CancellationToken ct);

    // -- Collections reporting -------------------------------------------

    /// <summary>The aged-debt report: who owes, which invoices, how old, and the payment history with collectors and mode.</summary>
    Task<CollectionsDto> GetCollectionsAsync(int tenantId, CollectionsQuery query, CancellationToken ct);

    /// <summary>Open invoices for the shop - what the "record payment" screen allocates a collection against.</summary>
    Task<IReadOnlyList<OpenInvoiceDto>> GetOpenInvoicesAsync(int tenantId, int shopId, CancellationToken ct);

    // -- Write-off and adjustments (admin-only surfaces) -----------------

    /// <summary>
    /// Writes off a shop's outstanding balance without a cash collection - waived
    /// debt, a shop closed with a balance, a disputed charge agreed in the shop's
    /// favour. Posts a negative Writeoff entry (balance down) and an audit row.
    /// </summary>
    Task<RecordWriteOffResult> RecordWriteOffAsync(int tenantId, RecordWriteOffRequest request, int userId, CancellationToken ct);

    /// <summary>
    /// Reverses an earlier write-off. Posts an Adjustment (+amount) so the shop
    /// owes again; the original Writeoff entry stays as history. Marks the audit
    /// row reversed atomically so one write-off cannot reverse twice.
    /// </summary>
    Task<RecordWriteOffResult> ReverseWriteOffAsync(int tenantId, int writeOffId, string reason, int userId, CancellationToken ct);

    /// <summary>Recent write-offs for the audit list - filterable by shop and date range.</summary>
    Task<IReadOnlyList<ShopWriteOffDto>> GetWriteOffsAsync(int tenantId, int? shopId, DateTime? from, DateTime? to, CancellationToken ct);

    // -- Manual adjustments -------------------------

    /// <summary>
    /// Posts a signed ledger entry: positive = charge-like, negative = credit-like.
    /// Admin/office surface only. Returns the new ledger row id.
    /// </summary>
    Task<int> PostAdjustmentAsync(int tenantId, PostAdjustmentRequest request, int userId, CancellationToken ct);

    /// <summary>
    /// Posts a negative ledger entry for an approved return. Idempotent per
    /// <paramref name="returnNoteId"/> — calling twice is a no-op. The
    /// <paramref name="amount"/> is the cash value to credit; zero stocks the
    /// return only (spoil / sample).
    /// </summary>
    Task PostCreditNoteAsync(int tenantId, int shopId, int returnNoteId, decimal amount, DateTime entryDate, string? notes, int userId, CancellationToken ct);

    /// <summary>
    /// Posts a positive (charge) or negative (credit) ledger entry for an
    /// admin edit or cancellation of a sales-rep order. Idempotent per
    /// <paramref name="auditId"/> via the OrderEdit reference type. A
    /// near-zero signed amount is a no-op (returns null).
    /// </summary>
    Task<int?> PostOrderEditAdjustmentAsync(int tenantId, int shopId, int auditId, decimal signedAmount, string? notes, int userId, CancellationToken ct);
}
