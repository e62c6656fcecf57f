/*
 * Two read-only display rows for an account screen: one shows an open invoice with its outstanding
 * balance and age, the other a past write-off and any reversal. Both are filled once through init
 * properties and work out every label and color afresh on each read. Stored times go through ToIst
 * before formatting, and colors come from ThemeColors with a fallback.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

public class OpenInvoiceRow
{
    public int    LedgerEntryId  { get; init; }
    public DateTime EntryDate      { get; init; }
    public decimal  InvoicedAmount { get; init; }
    public decimal  Outstanding     { get; init; }
    public int      AgeDays        { get; init; }
    public int?     DeliveryId     { get; init; }
    public string?  BillNumber     { get; init; }
    public string?  OrderNumber    { get; init; }

    /// <summary>
    /// Falls back from bill number to order number to the ledger entry id, so a row with neither
    /// shows "Entry #42".
    /// </summary>
    public string Label       => BillNumber ?? OrderNumber ?? $"Entry #{LedgerEntryId}";
    /// <summary>
    /// Example: invoiced 1,000.00 with 250.00 outstanding gives 750.00 received.
    /// </summary>
    public decimal Received    => InvoicedAmount - Outstanding;
    public string Subtitle    => $"{EntryDate.ToIst():dd MMM yyyy} · invoiced ₹{InvoicedAmount:N2} · received ₹{Received:N2}";
    public string OutstandingLabel => $"₹{Outstanding:N2}";

    /// <summary>A write-off is against a bill, so only an invoice with its delivery and something left on it can be settled alone.</summary>
    public bool CanSettleAlone => DeliveryId.HasValue && Outstanding > 0;
    /// <summary>
    /// Arms are checked top to bottom, so 30 days is plain, 31 to 90 is overdue, above 90 gets the
    /// last label, and a negative age falls into the first arm.
    /// </summary>
    public string AgeLabel    => AgeDays switch
    {
        <= 30 => $"{AgeDays} days",
        <= 90 => $"{AgeDays} days — overdue",
        _     => $"{AgeDays} days — over 90",
    };
    public Microsoft.Maui.Graphics.Color AgeColor => AgeDays switch
    {
        <= 30 => ThemeColors.Get("TextSubtle", "#0F172A"),
        <= 90 => ThemeColors.Get("Warning", "#0F172A"),
        _     => ThemeColors.Get("Danger", "#0F172A"),
    };
}

public class WriteOffRow
{
    public int      Id           { get; init; }
    public decimal  Amount          { get; init; }
    public string   Reason         { get; init; } = "";
    public DateTime WrittenOffAt    { get; init; }
    public int?     DeliveryId    { get; init; }
    public string?  BillNumber     { get; init; }
    public string?  WrittenOffByName { get; init; }
    public bool     IsReversed     { get; init; }
    public DateTime? ReversedAt    { get; init; }
    public string?  ReversedByName { get; init; }
    public string?  ReversalReason { get; init; }

    public string AmountLabel => $"₹{Amount:N2}";
    /// <summary>
    /// A null delivery marks a write-off of the whole balance, and a bill without a number shows as
    /// "Bill #7".
    /// </summary>
    public string ScopeLabel  => DeliveryId is null ? "Whole balance" : $"Bill {BillNumber ?? "#" + DeliveryId}";
    /// <summary>
    /// Blank parts, such as a missing name, are dropped so no empty separator appears.
    /// </summary>
    public string Subtitle    => string.Join(" · ",
        new[] { WrittenOffAt.ToIst().ToString("dd MMM yyyy"), ScopeLabel, WrittenOffByName }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
    /// <summary>
    /// Null unless reversed, which is what HasReversalLine tests; a null ReversedAt leaves the date
    /// part empty.
    /// </summary>
    public string? ReversalLine => IsReversed
        ? $"Reversed {ReversedAt?.ToIst():dd MMM yyyy}{(string.IsNullOrWhiteSpace(ReversedByName) ? "" : " by " + ReversedByName)}{(string.IsNullOrWhiteSpace(ReversalReason) ? "" : " — " + ReversalReason)}"
        : null;
    public bool HasReversalLine => ReversalLine is not null;
    public bool CanReverse  => !IsReversed;
    /// <summary>
    /// Reversed write-offs switch from the danger color to a muted one.
    /// </summary>
    public Microsoft.Maui.Graphics.Color AmountColor => IsReversed
        ? ThemeColors.Get("TextMuted", "#0F172A")
        : ThemeColors.Get("Danger", "#0F172A");
}
