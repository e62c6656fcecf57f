using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One returned line on the admin screen — product, quantity, the money
/// and what it did to stock.
/// </summary>
public class ReturnLineRow
{
    public string? Sku { get; init; }
    public string ProductName { get; init; } = "";
    public decimal Quantity { get; init; }
    public decimal UnitPrice { get; init; }
    public decimal LineTotal { get; init; }
    public bool IsResaleable { get; init; }
    public string? ReasonName { get; init; }

    /// <summary>
    /// Quantity drops trailing zeros, for example "2.5 × 40.00 = 100.00".
    /// </summary>
    public string Working => $"{Quantity:0.##} × {UnitPrice:N2} = {LineTotal:N2}";

    // Resaleable goods go back into stock; everything else is written off.
    public string StockLabel => IsResaleable ? "Back into stock" : "Written off";
    public Color StockColor => ThemeColors.Get(IsResaleable ? "Success" : "Warning", "#0F172A");
}

/// <summary>
/// A return on record, for the admin list — which shop, which bill, what
/// came back, and where it stands.
/// </summary>
public class ReturnRow
{
    public int Id { get; init; }
    public int ShopId { get; init; }
    public string ShopName { get; init; } = "";
    public string? ShopPhone { get; init; }

    /// <summary>The field order the goods were tied to, when one was in
    /// play.</summary>
    public int? FieldOrderId { get; init; }
    public string? OrderNumber { get; init; }
    public string? BillNumber { get; init; }

    /// <summary>Null when no reason was chosen, so the label prints
    /// "No reason given".</summary>
    public ReturnReason? Reason { get; init; }
    public string? ReasonName { get; init; }
    public bool RaisedAtDelivery { get; init; }

    public ReturnStatus Status { get; init; }
    public decimal TotalAmount { get; init; }
    public DateTime ReturnedAt { get; init; }
    public string? Notes { get; init; }
    public string? ApprovedByName { get; init; }
    public DateTime? ApprovedAt { get; init; }
    public string? RejectionReason { get; init; }
    public List<ReturnLineRow> Items { get; init; } = [];

    public string StatusLabel => Status.ToString();
    /// <summary>
    /// Any status other than approved or rejected shows as Warning.
    /// </summary>
    public Color StatusColor => ThemeColors.Get(Status switch
    {
        ReturnStatus.Approved => "Success",
        ReturnStatus.Rejected => "Danger",
        _ => "Warning",
    }, "#0F172A");

    /// <summary>
    /// A stored reason name takes precedence over the label derived from the enum.
    /// </summary>
    public string ReasonLabel => ReasonName ??
        (Reason is { } r ? ReturnReasonLabels.For(r) : "No reason given");

    /// <summary>The order number, or failing that the field order id, or
    /// failing that a note that no order was recorded.</summary>
    public string OrderLabel => string.IsNullOrWhiteSpace(OrderNumber)
        ? (FieldOrderId is { } id ? $"Order #{id}" : "No order recorded")
        : OrderNumber!;

    /// <summary>
    /// Blank or null parts are filtered out before joining, so no doubled separators appear. With
    /// no bill and not at the door this gives "05 Mar 2024 · Order #12".
    /// </summary>
    public string Subtitle => string.Join(" · ", new[]
    {
        $"{Ist.ToIst(ReturnedAt):dd MMM yyyy}",
        OrderLabel,
        string.IsNullOrWhiteSpace(BillNumber) ? null : "Bill " + BillNumber,
        RaisedAtDelivery ? "At the door" : null,
    }.Where(s => !string.IsNullOrWhiteSpace(s)));

    public string ItemCountLabel => Items.Count == 1 ? "1 line" : $"{Items.Count} lines";
    public bool HasNotes => !string.IsNullOrWhiteSpace(Notes);

    /// <summary>
    /// Only approved and rejected returns get an outcome line. Every other status yields null,
    /// which turns HasOutcome off. A null ApprovedAt leaves the date after the dot empty.
    /// </summary>
    public string? OutcomeLabel => Status switch
    {
        ReturnStatus.Approved => $"Approved by {ApprovedByName ?? "a manager"} · {ApprovedAt?.ToIst():dd MMM}",
        ReturnStatus.Rejected => "Rejected: " + (RejectionReason ?? "no reason given"),
        _ => null,
    };
    public bool HasOutcome => OutcomeLabel is not null;
}
