using CommunityToolkit.Mvvm.ComponentModel;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Field;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One product line as it appears on the driver's deliver sheet — the
/// ordered quantity, with a box beside it for what came back.
/// 
/// It carries <b>two</b> numbers, not one: the quantities the driver
/// counts, and the money. The order's line total is what the merchant was
/// <i>charged</i>, so the share of it that comes off the bill is worked out
/// from the returned quantity (<see cref="ReturnedValue"/>).
/// </summary>
public partial class DeliveryLineRow : ObservableObject
{
    [ObservableProperty] private string _returnedText;

    public DeliveryLineRow(
        SyncDeliveryLineDto line,
        IReadOnlyList<CachedReturnReason> reasons)
    {
        FieldOrderItemId = line.FieldOrderItemId;
        ProductName = line.ProductName;
        VariantLabel = line.VariantLabel;
        OrderedQuantity = line.Quantity;
        LineTotal = line.LineTotal;

        Reasons = reasons;
        ReasonNames = [.. reasons.Select(r => r.Name)];

        // The delivered box starts at the full ordered quantity.
        _syncing = true;
        DeliveredText = FormatQuantity(OrderedQuantity);
        _syncing = false;
    }

    public int? FieldOrderItemId { get; }
    public string ProductName { get; }
    public string VariantLabel { get; }
    public decimal OrderedQuantity { get; }
    public decimal LineTotal { get; }

    public IReadOnlyList<CachedReturnReason> Reasons { get; }
    public IReadOnlyList<string> ReasonNames { get; }

    public string Title => string.IsNullOrWhiteSpace(VariantLabel)
        ? ProductName
        : $"{ProductName} · {VariantLabel}";

    public string OrderedLabel => $"× {OrderedQuantity:0.##}";

    /// <summary>
    /// False when the line has no order item id, nothing was ordered,
    /// or no return reasons are configured: returning something without
    /// a reason to give is not offered.
    /// </summary>
    public bool CanReturn =>
        FieldOrderItemId.HasValue && OrderedQuantity > 0 && Reasons.Count > 0;

    /// <summary>
    /// What came back rather than being delivered. Blank means nothing
    /// came back, rather than throwing on a keystroke the driver is
    /// midway through making.
    /// </summary>
    public decimal ReturnedQuantity =>
        decimal.TryParse(ReturnedText, out var q) && q > 0 ? q : 0m;

    public bool IsReturning => ReturnedQuantity > 0;

    /// <summary>
    /// Returning <i>more</i> than was ordered. Not refused — the quantity
    /// is the driver's to enter — but flagged so it can be shown.
    /// </summary>
    public bool IsOverReturned => ReturnedQuantity > OrderedQuantity;

    /// <summary>
    /// What the driver actually handed over: the ordered quantity less
    /// what came back.
    /// </summary>
    // Clamped at zero: returning *more* than was ordered should not make
    // anything that reads this go negative.
    public decimal DeliveredQuantity => Math.Max(0m, OrderedQuantity - ReturnedQuantity);

    /// <summary>
    /// The "delivered" box — how many they drop off.
    /// Defaults to the ordered quantity and tracks the return box:
    /// returning 2 of 12 reads as delivering 10, and typing 10 here
    /// reads as returning 2. Two boxes, one fact — see OnReturnedTextChanged.
    /// </summary>
    [ObservableProperty] private string _deliveredText;

    /// <summary>
    /// Set while one box is being filled from the other, so the two
    /// handlers below can't bounce an update back at each other.
    /// </summary>
    private bool _syncing = false;

    partial void OnReturnedTextChanged(string value)
    {
        OnPropertyChanged(nameof(ReturnedQuantity));
        OnPropertyChanged(nameof(IsReturning));
        OnPropertyChanged(nameof(IsOverReturned));
        OnPropertyChanged(nameof(DeliveredQuantity));
        OnPropertyChanged(nameof(ReturnedValue));
        OnPropertyChanged(nameof(KeptLabel));
        if (_syncing) return;
        _syncing = true;
        DeliveredText = FormatQuantity(DeliveredQuantity);
        _syncing = false;
    }

    partial void OnDeliveredTextChanged(string value)
    {
        OnPropertyChanged(nameof(IsOverDelivered));
        if (_syncing || !decimal.TryParse(value, out var d) || d < 0) return;
        var returned = OrderedQuantity - d;
        _syncing = true;
        ReturnedText = returned > 0 ? FormatQuantity(returned) : null;
        _syncing = false;
    }

    /// <summary>
    /// Delivering more than was ordered — the mirror of IsOverReturned,
    /// on the delivered box. Not refused: the quantity is the driver's
    /// to enter, but it is flagged so it can be shown.
    /// </summary>
    public bool IsOverDelivered =>
        decimal.TryParse(DeliveredText, out var d) && d > OrderedQuantity;

    public string OverDeliveredLabel =>
        $"Only {OrderedQuantity:0.##} were ordered";

    private static string FormatQuantity(decimal q) => q.ToString("0.###");

    /// <summary>
    /// What the returned quantity comes off a bill that was charged at
    /// the full ordered amount.
    /// </summary>
    public decimal ReturnedValue => OrderedQuantity > 0
        ? decimal.Round(
            LineTotal * Math.Min(ReturnedQuantity, OrderedQuantity) / OrderedQuantity,
            2)
        : 0m;

    /// <summary>Says what is being delivered and what comes off the bill, or warns when more came back than was ordered.</summary>
    public string KeptLabel => IsOverReturned
        ? $"Only {OrderedQuantity:0.##} were ordered"
        : $"Delivering {DeliveredQuantity:0.##} · {ReturnedValue:N2} off the bill";

    [ObservableProperty] private int _selectedReasonIndex = -1;

    public CachedReturnReason SelectedReason =>
        SelectedReasonIndex >= 0 && SelectedReasonIndex < Reasons.Count
            ? Reasons[SelectedReasonIndex]
            : null;

    [ObservableProperty] private bool _isResaleable = false;

    [ObservableProperty] private bool _isEditable = true;

    partial void OnSelectedReasonIndexChanged(int value)
    {
        OnPropertyChanged(nameof(SelectedReason));
        if (SelectedReason is { } r)
        {
            // Resaleable is a guess; the driver can correct it per line.
            IsResaleable = r.IsResaleableByDefault;
        }
    }
}
