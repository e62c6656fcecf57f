/*
 * Holds one editable order row whose quantity, price and discount arrive as text, and derives
 * parsed values, net, GST and total amounts plus display captions from them. Each text property's
 * generated change hook calls Recalculate, which raises change notifications for the derived
 * values so bound views refresh; those values are recomputed on every read rather than stored.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core;
using SalesPortal.MAUI.Services;
using System.Diagnostics.CodeAnalysis;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>Editable order row with Quantity/Price/Discount columns.</summary>
public partial class OrderEditLine : ObservableObject
{
    [ObservableProperty] private string _quantityText = "1";
    [ObservableProperty] private string _priceText = "0";
    [ObservableProperty] private string _discountText = "0";

    public int? ProductId { get; init; }
    public int? ProductVariantId { get; init; }
    public string ProductName { get; init; } = "";
    public string? VariantLabel { get; init; }
    public string? Sku { get; init; }
    public string? Unit { get; init; }
    public decimal Mrp { get; init; }
    public decimal GstPercent { get; init; }

    /// <summary>
    /// Text that fails to parse with the current culture, or parses to zero or less, counts as 0,
    /// so a blank or invalid field gives a zero amount instead of an error.
    /// </summary>
    public decimal Quantity => decimal.TryParse(QuantityText, out var v) && v > 0 ? v : 0m;
    public decimal SellingPrice => decimal.TryParse(PriceText, out var v) && v > 0 ? v : 0m;
    /// <summary>
    /// Discount is capped at 100, so "150" acts as 100% and the net amount becomes zero.
    /// </summary>
    public decimal DiscountPercent => decimal.TryParse(DiscountText, out var v) && v > 0 ? Math.Min(v, 100m) : 0m;
    public decimal NetAmount
    {
        get
        {
            // Example: quantity 2, price 50 and discount 10 give gross 100 and net 90; with GST 18
            // the GST is 16.2 and LineTotal 106.2.
            var gross = Quantity * SellingPrice;
            return gross - (gross * DiscountPercent / 100m);
        }
    }
    public decimal GstAmount => NetAmount * GstPercent / 100m;
    public decimal LineTotal => NetAmount + GstAmount;

    public string Title => string.IsNullOrWhiteSpace(VariantLabel) ? ProductName : $"{ProductName} · {VariantLabel}";
    public string QuantityCaption => string.IsNullOrWhiteSpace(Unit) ? "Qty" : $"Qty ({Unit})";
    public string Working
    {
        get
        {
            var qtyPart = string.IsNullOrWhiteSpace(Unit) ? $"{Quantity:0.##}" : $"{Quantity:0.##} {Unit}";
            var parts = new List<string> { $"{qtyPart} × {SellingPrice:N2}" };
            if (DiscountPercent > 0) parts.Add($"less {DiscountPercent:0.##}%");
            if (GstPercent > 0) parts.Add($"GST {GstPercent:0.##}%");
            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// Title and QuantityCaption are not raised because they depend only on init-only properties.
    /// </summary>
    private void Recalculate()
    {
        OnPropertyChanged(nameof(Quantity));
        OnPropertyChanged(nameof(SellingPrice));
        OnPropertyChanged(nameof(DiscountPercent));
        OnPropertyChanged(nameof(NetAmount));
        OnPropertyChanged(nameof(GstAmount));
        OnPropertyChanged(nameof(Working));
        OnPropertyChanged(nameof(LineTotal));
    }

    partial void OnQuantityTextChanged(string value) => Recalculate();
    partial void OnPriceTextChanged(string value) => Recalculate();
    partial void OnDiscountTextChanged(string value) => Recalculate();
}
