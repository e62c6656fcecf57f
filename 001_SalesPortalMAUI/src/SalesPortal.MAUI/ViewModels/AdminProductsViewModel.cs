/*
 * Holds the admin's product list. LoadAsync fetches every product from the "products" endpoint,
 * sorts and maps them into rows, and stores them in _all, the full unfiltered set. ApplyFilter
 * copies the rows matching SearchText into the bound Products collection, so searching needs no
 * new fetch. The add, edit and price commands only navigate by Shell route with the product id in
 * the query. Delete asks for confirmation, calls the API, then reloads through LoadAsync.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// The admin's catalogue - name / SKU / pack / MRP / tax per product. Pricing opens on its own
/// screen per product.
/// </summary>
public partial class AdminProductsViewModel(IApiService api) : ObservableObject
{
    private readonly IApiService _api = api;

    public ObservableCollection<ProductRow> Products { get; } = new();

    /// <summary>
    /// Full result of the last load. Products only ever holds a filtered copy of it, so CountLabel
    /// can compare the two.
    /// </summary>
    private readonly List<ProductRow> _all = new();
    /// <summary>
    /// Has a single permit, so a second LoadAsync waits until the first one releases it in finally.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private bool isRefreshing;
    [ObservableProperty] private string? message;
    [ObservableProperty] private string? searchText;

    /// <summary>
    /// Computed from both lists, so it raises no change of its own; ApplyFilter announces it. With
    /// 12 loaded and 3 matching, it reads "3 of 12 products". A filter that matches every product
    /// reads as if there were no filter.
    /// </summary>
    public string CountLabel => _all.Count == Products.Count
        ? $"{_all.Count} products"
        : $"{Products.Count} of {_all.Count} products";

    partial void OnSearchTextChanged(string? value) => ApplyFilter();

    [RelayCommand]
    public async Task LoadAsync()
    {
        // Two loads in flight at once would trample each other into a doubled list.
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            var products = await _api.GetAsync<List<ProductDto>>("products") ?? new();
            // OrderByDescending on a bool puts true before false, so active products come first,
            // and each group is sorted by name.
            var items = products
                .OrderByDescending(p => p.IsActive)   // the off-sale ones still count, just sort below
                .ThenBy(p => p.Name)
                .Select(p => new ProductRow
                {
                    Id = p.Id, Name = p.Name, Sku = p.Sku, Unit = p.Unit,
                    Mrp = p.Mrp, SellingPrice = p.SellingPrice,
                    GstRatePercent = p.GstRatePercent, IsGstApplicable = p.IsGstApplicable,
                    CasePackSize = p.CasePackSize, IsActive = p.IsActive, ImageUrl = p.ImageUrl,
                })
                .ToList();

            // Both _all and the bound Products collection are replaced on the UI thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                _all.Clear();
                _all.AddRange(items);
                ApplyFilter();
                Message = items.Count == 0
                    ? "No products yet. Nothing can be put on an order until one exists here."
                    : null;
            });
        }
        catch (Exception ex) { Message = $"Could not load products: {ex.Message}"; }
        finally { IsBusy = false; IsRefreshing = false; _gate.Release(); }
    }

    private void ApplyFilter()
    {
        var term = SearchText?.Trim();
        // Matches the name or SKU as a case-insensitive substring, and a null SKU is compared as
        // "". A search that is blank or only whitespace shows everything.
        var shown = string.IsNullOrWhiteSpace(term)
            ? _all
            : _all.Where(p => p.Name.Contains(term, StringComparison.OrdinalIgnoreCase)
                           || (p.Sku ?? "").Contains(term, StringComparison.OrdinalIgnoreCase)).ToList();

        Products.Clear();
        foreach (var p in shown) Products.Add(p);
        OnPropertyChanged(nameof(CountLabel));
    }

    [RelayCommand]
    private async Task AddProductAsync()
    {
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("adminproductedit");
    }

    [RelayCommand]
    private async Task EditProductAsync(ProductRow? row)
    {
        if (row is null || Shell.Current is null) return;
        await Shell.Current.GoToAsync($"adminproductedit?productId={row.Id}");
    }

    [RelayCommand]
    private async Task EditPricesAsync(ProductRow? row)
    {
        if (row is null || Shell.Current is null) return;
        // The name is escaped because characters such as & would otherwise split the query.
        await Shell.Current.GoToAsync($"adminproductprices?productId={row.Id}&productName={Uri.EscapeDataString(row.Name)}");
    }

    [RelayCommand]
    private async Task DeleteProductAsync(ProductRow? row)
    {
        if (row is null || Shell.Current is null) return;
        var confirm = await Shell.Current.DisplayAlert($"Delete {row.Name}?",
            "It leaves the catalogue and stops syncing to phones. Past orders keep it. To stop selling it for now, edit it and turn \"On sale\" off instead.",
            "Delete", "Cancel");
        if (!confirm) return;

        IsBusy = true;
        try
        {
            if (await _api.DeleteAsync($"products/{row.Id}"))
            {
                // The success message is set after the reload because LoadAsync clears Message
                // whenever any products remain.
                await LoadAsync();
                Message = $"{row.Name} deleted. Phones drop it on their next sync.";
            }
            else Message = $"{row.Name} could not be deleted.";
        }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }

    public record ProductDto(int Id, string Name, string? Sku, string Unit, decimal Mrp,
        decimal? SellingPrice, decimal DefaultDiscountPercent, decimal GstRatePercent,
        bool IsGstApplicable, int? CasePackSize, bool IsActive, string? ImageUrl);
}
