using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Models;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// A product the salesman can order — quantity and price are entered and edited on the basket,
/// not here.
/// </summary>
public partial class OrderLineItem : ObservableObject
{
    public int ProductId { get; init; }

    /// <summary>null for a base-only product; otherwise the variant (a size/pack) this line is priced on.</summary>
    public int? VariantId { get; init; }
    public string? VariantLabel { get; init; }
    public string? Sku { get; init; }
    public string? Unit { get; init; }

    /// <summary>Display title — product name, plus the variant when one is ticked.</summary>
    public string Title => string.IsNullOrWhiteSpace(VariantLabel) ? ProductName : $"{ProductName} · {VariantLabel}";

    /// <summary>"12 Case × 149.00", or "12 × 149.00" when there's no unit.</summary>
    public string QuantityLabel => string.IsNullOrWhiteSpace(Unit)
        ? $"{Quantity:0.##} × {SellingPrice:N2}"
        : $"{Quantity:0.##} {Unit} × {SellingPrice:N2}";

    public string ProductName { get; init; } = "";
    public decimal Mrp { get; init; }

    /// <summary>The line's selling price — editable; initialised to the product's MRP.</summary>
    [ObservableProperty]
    private decimal _sellingPrice;

    [ObservableProperty]
    private decimal _quantity;

    /// <summary>Positive = discount off the line, negative = an upcharge.</summary>
    [ObservableProperty]
    private decimal _discountPercent;

    [ObservableProperty]
    private bool _isMandatory;

    public decimal GstPercent { get; init; }

    /// <summary>Quantity × selling price, less the line's % discount/upcharge.</summary>
    public decimal NetAmount => Quantity * SellingPrice * (1 - DiscountPercent / 100m);

    /// <summary>
    /// GST is charged on the net after discount. For example, 1350 at 18% adds 243, for a line
    /// total of 1593.
    /// </summary>
    public decimal GstAmount => NetAmount * GstPercent / 100m;
    public decimal LineTotal => NetAmount + GstAmount;
    public bool HasGst => GstPercent > 0;
    public string GstLabel => HasGst ? $"GST {GstPercent:0.##}% · {GstAmount:N2}" : "No GST on this item";

    // Qty and price are typed into text cells directly — these mirror the underlying
    // numeric property, kept in step both ways.
    private bool _syncing;

    [ObservableProperty]
    private string _quantityText = "";

    [ObservableProperty]
    private string _priceText = "";

    /// <summary>
    /// These values are computed, so every input change must raise them by name here. A new derived
    /// property must be added to this list.
    /// </summary>
    private void Recalculate()
    {
        OnPropertyChanged(nameof(NetAmount));
        OnPropertyChanged(nameof(GstAmount));
        OnPropertyChanged(nameof(GstLabel));
        OnPropertyChanged(nameof(QuantityLabel));
        OnPropertyChanged(nameof(LineTotal));
    }

    partial void OnSellingPriceChanged(decimal value)
    {
        // The guard stops the number and its text from rewriting each other in a loop. The text is
        // written with at most two decimals, so 12.50 shows as "12.5".
        if (!_syncing) { _syncing = true; PriceText = value.ToString("0.##"); _syncing = false; }
        Recalculate();
    }

    partial void OnQuantityChanged(decimal value)
    {
        if (!_syncing) { _syncing = true; QuantityText = value.ToString("0.##"); _syncing = false; }
        Recalculate();
    }

    partial void OnDiscountPercentChanged(decimal value) => Recalculate();

    partial void OnQuantityTextChanged(string value)
    {
        if (_syncing)
            return;

        _syncing = true;
        // Text is parsed with the phone's current culture. Unparseable, zero or negative text sets
        // the quantity to 0 rather than keeping the old value. The cell keeps what was typed
        // because the guard blocks the write-back.
        Quantity = decimal.TryParse(value, out var parsed) && parsed > 0 ? parsed : 0;
        _syncing = false;
        Recalculate();
    }

    partial void OnPriceTextChanged(string value)
    {
        if (_syncing)
            return;

        _syncing = true;
        SellingPrice = decimal.TryParse(value, out var parsed) && parsed > 0 ? parsed : 0;
        _syncing = false;
        Recalculate();
    }
}
