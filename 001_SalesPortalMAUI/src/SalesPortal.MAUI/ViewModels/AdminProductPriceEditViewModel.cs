using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Create or edit one dated, scoped, prioritised selling price.
///
/// The one thing that matters here is that the <b>scope value has to match what
/// is on the shop</b>. The billing engine looks a category up by comparing names,
/// and the shop's rating by its band — so a price saved as "Sweets" will quietly
/// never apply to a shop recorded as "Sweet". The screen says that out loud.
/// </summary>
[QueryProperty(nameof(ProductId), "productId")]
[QueryProperty(nameof(PriceId), "priceId")]
[QueryProperty(nameof(ProductName), "productName")]
public partial class AdminProductPriceEditViewModel : ObservableObject
{
    private readonly IApiService _api;

    /// <summary>Picker rows, in the order the server defines them.</summary>
    public IReadOnlyList<string> ScopeOptions { get; } = new[] { "Region", "Shop category", "Rating band" };

    [ObservableProperty] private int _productId;
    [ObservableProperty] private int _priceId;           // 0 when creating
    [ObservableProperty] private string _productName;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _message;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ScopeValueLabel), nameof(ScopeValueHint))]
    private int _selectedScopeIndex;

    [ObservableProperty] private string _scopeValue;
    [ObservableProperty] private string _sellingPrice;   // entry as text → decimal on save
    [ObservableProperty] private string _priority;       // entry as text → int on save
    [ObservableProperty] private bool _hasWindow;
    [ObservableProperty] private DateTime _validFrom;
    [ObservableProperty] private DateTime _validTo;
    [ObservableProperty] private bool _isActive;

    public AdminProductPriceEditViewModel(IApiService api)
    {
        _api = api;
        _priority = "0";
        _validFrom = Ist.Today;
        _validTo = Ist.Today.AddMonths(1);
        _isActive = true;
    }

    public string Title => PriceId > 0 ? "Edit price" : "New scoped price";

    /// <summary>
    /// Title is derived from PriceId, so it has to be re-announced whenever PriceId changes.
    /// </summary>
    partial void OnPriceIdChanged(int value) => OnPropertyChanged(nameof(Title));

    public string ScopeValueLabel => SelectedScopeIndex switch
    {
        1 => "Shop category",
        2 => "Rating band",
        _ => "Region",
    };

    public string ScopeValueHint => SelectedScopeIndex switch
    {
        1 => "Must match the category on the shop exactly — the same word, spelled the same way.",
        2 => "A shop rating band, e.g. 0-2. This is what lets price follow payment behaviour.",
        _ => "The region or state name as it is recorded on the shop.",
    };

    [RelayCommand]
    public async Task LoadAsync()
    {
        // Prefill from the list so the screen is instant; then confirm against the
        // server, which stores times rather than dates.
        List<AdminProductPricesViewModel.ProductPriceDto>? all;
        try
        {
            // The whole list for the product is fetched and the row is picked out here.
            all = await _api.GetAsync<List<AdminProductPricesViewModel.ProductPriceDto>>($"field/admin/product-prices?productId={ProductId}");
        }
        catch (Exception ex)
        {
            // On a failed load the form stays on its defaults and the error is shown instead.
            Message = ex.Message;
            return;
        }
        // When no row carries PriceId, as when creating, every field keeps its constructor
        // default.
        var existing = all?.Find(p => p.Id == PriceId);
        if (existing == null)
        {
            return; // creating a new one — defaults already in place
        }

        ProductName = existing.ProductName;
        // This mapping, the one in SaveAsync, and both label switches must follow the ScopeOptions
        // order. Any scope not listed here falls back to Region (index 0).
        SelectedScopeIndex = existing.Scope switch
        {
            PriceScope.Category => 1,
            PriceScope.RatingBand => 2,
            _ => 0,
        };
        ScopeValue = existing.ScopeValue;
        SellingPrice = existing.SellingPrice.ToString("0.00", CultureInfo.InvariantCulture);
        Priority = existing.Priority.ToString(CultureInfo.InvariantCulture);
        IsActive = existing.IsActive;
        // A window counts as set if either end is stored. A missing end keeps its constructor
        // default, today or one month on.
        HasWindow = existing.ValidFrom != null || existing.ValidTo != null;
        if (existing.ValidFrom != null) ValidFrom = existing.ValidFrom.Value;
        if (existing.ValidTo != null) ValidTo = existing.ValidTo.Value;
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (string.IsNullOrWhiteSpace(ScopeValue))
        {
            Message = "Name the " + ScopeValueLabel.ToLowerInvariant() + " this price applies to.";
            return;
        }
        // Invariant culture makes "." the decimal point whatever the device language. Zero is
        // accepted; only negatives are refused.
        if (!decimal.TryParse(SellingPrice?.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var price) || price < 0)
        {
            Message = "The selling price must be a number, and cannot be negative.";
            return;
        }
        if (!int.TryParse(Priority?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var priority))
        {
            Message = "Priority must be a whole number.";
            return;
        }
        // Only dates are compared, so a window that starts and ends on the same day is allowed.
        if (HasWindow && ValidTo.Date < ValidFrom.Date)
        {
            Message = "The end date is before the start date.";
            return;
        }

        var scope = SelectedScopeIndex switch
        {
            1 => PriceScope.Category,
            2 => PriceScope.RatingBand,
            _ => PriceScope.Region,
        };

        // Busy is raised only after validation passes, so a rejected form never blocks the screen.
        IsBusy = true;
        try
        {
            await _api.PostAsync<object>("field/admin/product-prices", new
            {
                id = PriceId > 0 ? PriceId : (int?)null,
                productId = ProductId,
                scope = (int)scope,
                scopeValue = ScopeValue.Trim(),
                sellingPrice = price,
                priority,
                validFrom = HasWindow ? DateTime.SpecifyKind(ValidFrom.Date, DateTimeKind.Utc) : (DateTime?)null,
                validTo = HasWindow ? DateTime.SpecifyKind(ValidTo.Date, DateTimeKind.Utc) : (DateTime?)null,
                isActive = IsActive,
            });

            // Navigation happens only when hosted in a Shell; otherwise the screen stays open
            // after saving.
            if (Shell.Current != null)
            {
                await Shell.Current.GoToAsync("..");
            }
        }
        catch (Exception ex)
        {
            Message = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        if (Shell.Current != null)
        {
            await Shell.Current.GoToAsync("..");
        }
    }
}

/// <summary>
/// One product-depot row plus the price the shop pays for it there.
///
/// MRP and price are shown together because they are not the same number and the
/// difference is the whole point of the screen: MRP is the sticker on the carton,
/// price is what depot charges the shop.
/// </summary>
public class ProductRow
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public string Sku { get; init; }
    public string Unit { get; init; }
    public decimal Mrp { get; init; }
    public decimal? SellingPrice { get; init; }
    public decimal GstRatePercent { get; init; }
    public bool IsGstApplicable { get; init; }
    public int? CasePackSize { get; init; }
    public bool IsActive { get; init; }
    public string ImageUrl { get; init; }

    public string ImageSource => MediaUrls.Absolute(ImageUrl);
    public bool HasImage => ImageSource != null;

    /// <summary>Price first, MRP as a reference — a person deciding a price wants
    /// to see both at a glance, not have to tap in.</summary>
    public string PriceLabel
    {
        get
        {
            var unit = string.IsNullOrWhiteSpace(Unit) ? "" : $" / {Unit}";
            var shown = SellingPrice ?? Mrp;
            // With SellingPrice 45, MRP 50 and Unit "pc", this gives "₹45.00 / pc · MRP ₹50.00". A
            // null price, or one equal to MRP, shows only the single figure.
            return shown == Mrp ? $"₹{Mrp:N2}{unit}" : $"₹{shown:N2}{unit} · MRP ₹{Mrp:N2}";
        }
    }

    /// <summary>
    /// Null parts are dropped, giving for example "SKU A1 · GST 18% · 12 per case". The "0.##"
    /// format prints 18.00 as "18" and 12.5 as "12.5".
    /// </summary>
    public string Subtitle => string.Join(" · ",
        new[]
        {
            string.IsNullOrWhiteSpace(Sku) ? null : $"SKU {Sku}",
            IsGstApplicable ? $"GST {GstRatePercent:0.##}%" : "No GST",
            CasePackSize.HasValue ? $"{CasePackSize} per case" : null,
        }.Where(s => !string.IsNullOrWhiteSpace(s)));

    public string StatusLabel => IsActive ? "On sale" : "Withdrawn";

    public Microsoft.Maui.Graphics.Color StatusColor => IsActive
        ? ThemeColors.Get("Success", "#0F172A")
        : ThemeColors.Get("TextMuted", "#0F172A");

    public bool HasNoUnit => string.IsNullOrWhiteSpace(Unit);
}
