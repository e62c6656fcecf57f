/*
 * Two display-only row models. CollectionRow turns one recorded payment into the labels, flags and
 * amount colour a list shows, and CollectorRow sums up one collector's takings. Every value is set
 * once at creation, and each label is worked out again on each read from those values. Each
 * optional text line comes with a Has flag, so a view can hide the line when it is null.
 */
using Microsoft.Maui.Graphics;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

public class CollectionRow
{
    public int Id { get; init; }
    public int? ShopId { get; init; }
    public string ShopName { get; init; } = "";
    public string? ShopPhone { get; init; }
    /// <summary>
    /// A value of 1 reads as collected at the shop, and any other value reads as office.
    /// </summary>
    public int Source { get; init; }
    public DateTime CollectedAt { get; init; }
    public decimal Amount { get; init; }
    public PaymentMode Mode { get; init; }
    public string? CollectedByName { get; init; }
    public string? BillNumber { get; init; }
    public string? OrderNumber { get; init; }
    public string? ReferenceNumber { get; init; }
    public decimal? InvoicedAmount { get; init; }
    public decimal ShopOutstanding { get; init; }
    public bool IsVoided { get; init; }
    public string? VoidReason { get; init; }

    /// <summary>
    /// A mode not listed here falls back to the enum's own name.
    /// </summary>
    public string ModeLabel => Mode switch
    {
        PaymentMode.Cash => "Cash",
        PaymentMode.UpiIndia => "UPI",
        PaymentMode.BankTransfer => "Bank / online",
        PaymentMode.Cheque => "Cheque",
        _ => Mode.ToString(),
    };

    public string AmountLabel => $"₹{Amount:N2}";
    public string SourceLabel => Source == 1 ? "At the shop" : "Office";

    /// <summary>
    /// The time is turned to IST before formatting. Blank parts, such as a null collector name, are
    /// dropped, so no separator is ever doubled. That gives something like "time · Office · Cash".
    /// </summary>
    public string Subtitle =>
        string.Join(" · ",
            new[] { Ist.ToIst(CollectedAt).ToString("dd MMM HH:mm"), SourceLabel, ModeLabel, CollectedByName }
                .Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>
    /// The bill number wins, and the order number is used only when the bill number is null.
    /// </summary>
    public string? BillLabel => BillNumber ?? OrderNumber;
    public bool HasBill => !string.IsNullOrWhiteSpace(BillLabel);

    // What the bill said there was, against what came in. Only when it was
    // shorter.
    public decimal? ShortBy =>
        InvoicedAmount is { } bill && bill > Amount ? bill - Amount : null;

    /// <summary>
    /// For example, a bill of 1,000 with 800 collected gives ShortBy 200 and "short by ₹200.00".
    /// Paying in full or more, or having no invoiced amount, gives no line.
    /// </summary>
    public string? ShortLine => ShortBy is { } s
        ? $"Bill {BillLabel} was ₹{InvoicedAmount:N2} — short by ₹{s:N2}"
        : null;
    public bool HasShortLine => ShortLine is not null;

    // What is still open against the shop.
    public string? OutstandingLine => ShopOutstanding > 0
        ? $"Shop still owes ₹{ShopOutstanding:N2}"
        : null;
    public bool HasOutstandingLine => OutstandingLine is not null;

    public string? VoidLine => IsVoided
        ? "Reversed" + (string.IsNullOrWhiteSpace(VoidReason) ? "" : " — " + VoidReason)
        : null;
    public bool HasVoidLine => VoidLine is not null;

    /// <summary>
    /// A null or non-positive ShopId fails the pattern, so only a real shop with money still owed
    /// can be settled.
    /// </summary>
    public bool CanSettle => ShopId is > 0 && !IsVoided && ShopOutstanding > 0;

    /// <summary>
    /// Voided comes first, so a reversed collection that was also short shows muted and not as a
    /// warning.
    /// </summary>
    public Color AmountColor =>
        IsVoided ? ThemeColors.Get("TextMuted", "#0F172A")
        : ShortBy is not null ? ThemeColors.Get("Warning", "#0F172A")
        : ThemeColors.Get("Success", "#0F172A");
}

public class CollectorRow
{
    public int? UserId { get; init; }
    public string Name { get; init; } = "";
    public int Count { get; init; }
    public decimal Total { get; init; }
    public decimal CashTotal { get; init; }

    public string TotalLabel => $"₹{Total:N2}";
    /// <summary>
    /// For example, Count 3 with no cash gives "3 collection(s) · nothing in cash".
    /// </summary>
    public string Subtitle => CashTotal > 0
        ? $"{Count} collection(s) · ₹{CashTotal:N2} of it in cash"
        : $"{Count} collection(s) · nothing in cash";
}
