using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

public partial class AdminShopRow
{
    public string ShopName { get; init; } = "";
    public int Id { get; init; }
    public string OwnerName { get; init; }
    public string? Phone { get; init; }
    public string Category { get; init; }
    public string City { get; init; }
    public string? Address { get; init; }
    public string? GstNumber { get; init; }
    public double? Latitude { get; init; }
    public double? Longitude { get; init; }
    public bool IsVerified { get; init; }
    public ShopApprovalStatus ApprovalStatus { get; init; }
    public string? ApprovalNote { get; init; }
    public string? CancellationNote { get; init; }
    public string? ApprovalByName { get; init; }
    public int ResubmitCount { get; init; }
    public string? RegisteredByName { get; init; }
    public decimal Outstanding { get; init; }
    public decimal? CreditLimit { get; init; }
    public DateTime CreatedAt { get; init; }
    /// <summary>The names of the beats this shop is on.</summary>
    public IReadOnlyList<string> RouteNames { get; init; } = Array.Empty<string>();

    /// <summary>When the shop was closed — null while it is still open.</summary>
    public DateTime? ClosedAt { get; init; }
    public string? ClosureReason { get; init; }
    public string? ClosedByName { get; init; }

    public string StatusLabel => ApprovalStatus.ToString();
    /// <summary>
    /// Pending, and any status not listed, show the Warning colour.
    /// </summary>
    public Color StatusColor => ApprovalStatus switch
    {
        ShopApprovalStatus.Approved  => ThemeColors.Get("Success", "#0F172A"),
        ShopApprovalStatus.Rejected  => ThemeColors.Get("Danger", "#0F172A"),
        ShopApprovalStatus.Cancelled => ThemeColors.Get("TextMuted", "#0F172A"),
        _                            => ThemeColors.Get("Warning", "#0F172A"),
    };
    /// <summary>
    /// True for a shop that can still be decided on — Pending, or Rejected (which can still be approved).
    /// </summary>
    public bool CanDecide =>
        ApprovalStatus is ShopApprovalStatus.Pending or ShopApprovalStatus.Rejected;

    /// <summary>True only for a Pending shop.</summary>
    public bool IsPending => ApprovalStatus == ShopApprovalStatus.Pending;

    /// <summary>The rejection or withdrawal note, when there is one.</summary>
    public string? NoteToShow => ApprovalStatus switch
    {
        ShopApprovalStatus.Rejected  => string.IsNullOrWhiteSpace(ApprovalNote) ? null : $"Rejected: {ApprovalNote}",
        ShopApprovalStatus.Cancelled => string.IsNullOrWhiteSpace(CancellationNote) ? null : $"Withdrawn: {CancellationNote}",
        _ => null,
    };
    public bool HasNote => NoteToShow is not null;
    /// <summary>
    /// Blank parts are skipped, so a shop with no phone reads "Owner · City".
    /// </summary>
    public string Subtitle => string.Join(" · ", new[] { OwnerName, Phone, City }.Where(s => !string.IsNullOrWhiteSpace(s)));
    /// <summary>
    /// A blank registering name reads "added by admin". CreatedAt is shown as an IST date. The
    /// resubmission count only appears when it is above zero.
    /// </summary>
    public string Provenance =>
        $"{(string.IsNullOrWhiteSpace(RegisteredByName) ? "added by admin" : $"by {RegisteredByName}")} · {Ist.ToIst(CreatedAt):dd MMM yyyy}"
        + (ResubmitCount > 0 ? $" · resubmitted ×{ResubmitCount}" : "");
    /// <summary>True when latitude or longitude is missing.</summary>
    public bool HasNoLocation => Latitude is null || Longitude is null;
    /// <summary>True when both latitude and longitude are present — the opposite of <see cref="HasNoLocation"/>.</summary>
    public bool HasLocation => !HasNoLocation;
    /// <summary>
    /// Always formatted, even with no number. Show it only when HasGstNumber is true.
    /// </summary>
    public string GstLabel => $"GST {GstNumber}";
    /// <summary>False when no GST number was recorded.</summary>
    public bool HasGstNumber => !string.IsNullOrWhiteSpace(GstNumber);

    /// <summary>True once the shop has been closed.</summary>
    public bool IsClosed => ClosedAt.HasValue;

    /// <summary>False once closed.</summary>
    public bool IsOpen => !IsClosed;

    /// <summary>"Closed" supersedes the approval status once a shop is closed — a closed shop
    /// usually also reads Approved, which tells nothing about whether it can still take orders.</summary>
    public string EffectiveStatusLabel => IsClosed ? "Closed" : StatusLabel;
    public Color EffectiveStatusColor => IsClosed ? ThemeColors.Get("TextMuted", "#0F172A") : StatusColor;

    /// <summary>When the shop was closed, by whom and why — null while it is open.</summary>
    public string? ClosureLine => !IsClosed ? null
        : $"Closed {(ClosedAt.HasValue ? Ist.ToIst(ClosedAt.Value) : (DateTime?)null):dd MMM yyyy}"
        + (string.IsNullOrWhiteSpace(ClosedByName) ? "" : $" by {ClosedByName}")
        + (string.IsNullOrWhiteSpace(ClosureReason) ? "" : $" — {ClosureReason}");

    public bool HasClosureLine => ClosureLine is not null;

    /// <summary>Shown for a closed shop that still owes something.</summary>
    public string? ClosedOwingLine => IsClosed && Outstanding > 0
        ? $"Still owes ₹{Outstanding:N0} — collectable, or write it off"
        : null;
    public bool HasClosedOwingLine => ClosedOwingLine is not null;

    /// <summary>Open, not Cancelled, yet on no beat.</summary>
    public bool IsOffBeat => IsOpen && RouteNames.Count == 0 && ApprovalStatus != ShopApprovalStatus.Cancelled;

    public string RoutesLabel => RouteNames.Count == 0 ? "On no beat" : $"Beat: {string.Join(", ", RouteNames)}";

    /// <summary>Any open shop can be closed except a Cancelled one.</summary>
    public bool CanClose => IsOpen && ApprovalStatus != ShopApprovalStatus.Cancelled;
}
