using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One row of the "Pricing plans" list: a scoped price, already shaped for
/// display. It carries the raw fields plus the labels the cell shows, so the
/// cell stays dumb XAML with no converters.
/// </summary>
public class ProductPriceRow
{
    public int Id { get; init; }
    public int ProductId { get; init; }
    public PriceScope Scope { get; init; }
    public decimal SellingPrice { get; init; }
    public DateTime? ValidFrom { get; init; }
    public DateTime? ValidTo { get; init; }
    public int Priority { get; init; }
    public bool IsActive { get; init; }

    /// <summary>The Scope as a sentence, for the scope line.</summary>
    public string ScopeLabel => Scope switch
    {
        PriceScope.Region => "Region · " + ScopeValue,
        PriceScope.ShopCategory => "Shop category · " + ScopeValue,
        PriceScope.RatingBand => "Rating band · " + ScopeValue,
        _ => ScopeValue
    };

    /// <summary>The price as it reads — two decimal places, Rupee.</summary>
    public string PriceLabel => $"₹{SellingPrice:N2}";

    /// <summary>The product's name.</summary>
    public string ProductName { get; init; } = "";

    /// <summary>The value the scope matches on.</summary>
    public string ScopeValue { get; init; } = "";

    /// <summary>The Priority as a sentence.</summary>
    public string PriorityLabel => "Priority " + Priority;

    /// <summary>The valid-from / valid-to window, as one readable line.</summary>
    public string WindowLabel
    {
        get
        {
            if (ValidFrom == null && ValidTo == null)
                return "No dates — always applies";

            var from = ValidFrom is DateTime a ? Ist.ToIst(a).ToString("d MMM yyyy") : "any time";
            var to = ValidTo is DateTime b ? Ist.ToIst(b).ToString("d MMM yyyy") : "no end";
            return from + " → " + to;
        }
    }

    /// <summary>True while the row is switched on *and* today falls inside its date window.</summary>
    public bool IsInPlayToday
    {
        get
        {
            if (!IsActive) return false;
            var today = DateTime.UtcNow.Date;
            if (ValidFrom is DateTime a && a.Date > today) return false;
            if (ValidTo is DateTime b && b.Date < today) return false;
            return true;
        }
    }

    /// <summary>The chip's words — on/off first, then whether today is inside the window at all.</summary>
    public string StatusLabel =>
        !IsActive ? "Off" :
        IsInPlayToday ? "In play today" :
        "Out of window";

    public Color StatusColor =>
        !IsActive ? ThemeColors.Get("TextMuted", "#0F172A") :
        IsInPlayToday ? ThemeColors.Get("Success", "#0F172A") :
        ThemeColors.Get("Warning", "#0F172A");
}

/// <summary>
/// "Pricing plans", one product's list. The product's id and name come as
/// route parameters.
/// </summary>
[QueryProperty(nameof(ProductId), "productId")]
[QueryProperty(nameof(ProductName), "productName")]
public partial class AdminProductPricesViewModel : ObservableObject
{
    private readonly IApiService _api;

    public AdminProductPricesViewModel(IApiService api)
    {
        _api = api;
        _baseLabel = "";
        Prices = new ObservableCollection<ProductPriceRow>();
    }

    [ObservableProperty] private int _productId;
    [ObservableProperty] private string? _productName;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _message;

    /// <summary>Set in the constructor so it is never null.</summary>
    [ObservableProperty] private string _baseLabel;

    /// <summary>A second Load racing the first would clear the list mid-await.</summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public ObservableCollection<ProductPriceRow> Prices { get; }
    public string CountLabel => Prices.Count == 1 ? "1 scoped price" : $"{Prices.Count} scoped prices";
    public bool IsEmpty => Prices.Count == 0;

    [RelayCommand]
    public async Task LoadAsync()
    {
        if (ProductId <= 0) return;
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            var rows = await _api.GetAsync<List<ProductPriceDto>>($"field/admin/product-prices?productId={ProductId}")
                       ?? new List<ProductPriceDto>();

            // The product's own selling price is the header of this screen —
            // without it the scoped prices read as floating numbers, with no
            // sense of what they are *against*.
            string baseLabel;
            try
            {
                var product = await _api.GetAsync<AdminProductEditViewModel.ProductDetailDto>($"products/{ProductId}");
                baseLabel = product != null
                    ? $"Everywhere else: ₹{(product.SellingPrice ?? product.Mrp):N2}" +
                      (product.SellingPrice != null ? $"  ·  MRP ₹{product.Mrp:N2}" : " (its MRP — no selling price set)")
                    : "";
            }
            catch { baseLabel = ""; }

            var items = rows.Select(r => new ProductPriceRow
            {
                Id = r.Id,
                ProductId = r.ProductId,
                ProductName = r.ProductName,
                Scope = r.Scope,
                ScopeValue = r.ScopeValue,
                SellingPrice = r.SellingPrice,
                ValidFrom = r.ValidFrom,
                ValidTo = r.ValidTo,
                Priority = r.Priority,
                IsActive = r.IsActive
            }).ToList();
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                BaseLabel = baseLabel;
                Prices.Clear();
                foreach (var r in items) Prices.Add(r);
                OnPropertyChanged(nameof(CountLabel));
                OnPropertyChanged(nameof(IsEmpty));
                Message = items.Count == 0
                    ? "No scoped prices. Every shop pays the product's own selling price."
                    : null;
            });
        }
        catch (Exception ex) { Message = "Could not load prices: " + ex.Message; }
        finally { IsBusy = false; IsRefreshing = false; _gate.Release(); }
    }

    [RelayCommand]
    private async Task AddPriceAsync()
    {
        if (Shell.Current == null) return;
        await Shell.Current.GoToAsync(
            $"adminproductpriceedit?productId={ProductId}&productName={Uri.EscapeDataString(ProductName ?? "")}");
    }

    [RelayCommand]
    private async Task EditPriceAsync(ProductPriceRow? row)
    {
        if (row == null || Shell.Current == null) return;
        await Shell.Current.GoToAsync(
            $"adminproductpriceedit?productId={ProductId}&priceId={row.Id}&productName={Uri.EscapeDataString(ProductName ?? "")}");
    }

    [RelayCommand]
    private async Task DeletePriceAsync(ProductPriceRow? row)
    {
        if (row == null || Shell.Current == null) return;
        if (!await Shell.Current.DisplayAlert(
                "Remove this price?",
                row.ScopeLabel + " goes back to the product's own selling price. Orders already taken keep the price they were taken at. To pause it instead, edit it and turn it off.",
                "Remove", "Cancel"))
            return;

        IsBusy = true;
        try
        {
            if (await _api.DeleteAsync($"field/admin/product-prices/{row.Id}"))
            {
                await LoadAsync();
                Message = row.ScopeLabel + " removed.";
            }
            else
            {
                Message = "That price could not be removed.";
            }
        }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }

    /// <summary>The rows the list reads from the product-prices endpoint.</summary>
    public record ProductPriceDto(
        int Id,
        int ProductId,
        string ProductName,
        PriceScope Scope,
        string ScopeValue,
        decimal SellingPrice,
        DateTime? ValidFrom,
        DateTime? ValidTo,
        int Priority,
        bool IsActive);
}
