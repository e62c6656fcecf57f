/*
 * Holds one received payment as init-only values and derives display text, flags and a colour from
 * them for binding, so every label is recomputed from the same fields each time it is read.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.MAUI.ViewModels;

// UI row for a received-payment history line.
public class ReceiptRow
{
    public int Id { get; init; }
    public PaymentMode Mode { get; init; }
    public decimal Amount { get; init; }
    public DateTime ReceivedAt { get; init; }
    public string? ReferenceNumber { get; init; }
    public string? BillNumber { get; init; }
    public string? Notes { get; init; }
    public string? ReceivedByName { get; init; }
    public bool IsVoided { get; init; }
    public string? VoidedByName { get; init; }
    public string? VoidReason { get; init; }

    /// <summary>
    /// Modes without an explicit label fall back to the enum member's name.
    /// </summary>
    public string ModeLabel => Mode switch
    {
        PaymentMode.Cash => "Cash",
        PaymentMode.Upi => "UPI",
        PaymentMode.BankTransfer => "Bank / online",
        PaymentMode.Cheque => "Cheque",
        _ => Mode.ToString(),
    };

    public string AmountLabel => $"{Amount:N2}";

    /// <summary>
    /// Blank or null parts are dropped before joining, so a row with only a date and receiver shows
    /// two parts and one separator.
    /// </summary>
    public string Subtitle => string.Join(" · ",
        new[]
        {
            Core.Time.Ist.ToIst(ReceivedAt).ToString("dd MMM yyyy"),
            string.IsNullOrWhiteSpace(ReferenceNumber) ? null : "ref " + ReferenceNumber,
            string.IsNullOrWhiteSpace(BillNumber) ? null : "Bill " + BillNumber,
            ReceivedByName,
        }.Where(s => !string.IsNullOrWhiteSpace(s)));

    public bool HasNotes => !string.IsNullOrWhiteSpace(Notes);

    /// <summary>
    /// A null voider falls back to "an admin"; non-voided rows give an empty string.
    /// </summary>
    public string VoidLabel => IsVoided
        ? $"Reversed by {VoidedByName ?? "an admin"} — {VoidReason}"
        : "";

    public bool CanReverse => !IsVoided;

    /// <summary>
    /// Voided amounts use the muted theme key, others the success key, with the same fallback value
    /// for both.
    /// </summary>
    public Color AmountColor => IsVoided
        ? Services.ThemeColors.Get("OnDarkMuted", "#0F172A")
        : Services.ThemeColors.Get("Success",     "#0F172A");
}
