using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>Order entry for one shop.</summary>
[QueryProperty(nameof(Shop), "Shop")]
[QueryProperty(nameof(RouteId), "RouteId")]
public partial class OrderEntryViewModel : ObservableObject
{
    private readonly IReferenceData _reference;
    private readonly IOrderCaptureService _capture;
    private readonly IAuthStateService _auth;

    public OrderEntryViewModel(IReferenceData reference, IOrderCaptureService capture, IAuthStateService auth)
    {
        _reference = reference;
        _capture = capture;
        _auth = auth;
        _geofenceMessage = "Checking location…";
    }

    [ObservableProperty] RouteShopItem? _shop;

    /// <summary>0 when reached from Today rather than from Route.</summary>
    [ObservableProperty] int _routeId;

    [ObservableProperty] bool _isBusy;
    [ObservableProperty] string _geofenceMessage;
    [ObservableProperty] bool _canCapture;
    [ObservableProperty] string? _notes;

    [ObservableProperty] DateTime? _deliveryDate;

    [ObservableProperty] string? _mandatoryPrompt;

    partial void OnShopChanged(RouteShopItem? value) => _ = InitialiseAsync();

    /// <summary>The order as it is being built — distinct from the search box below.</summary>
    public ObservableCollection<OrderLineItem> Lines { get; } = new();

    /// <summary>What this outlet must carry that isn't here yet.</summary>
    public ObservableCollection<CachedMandatorySku> MandatoryPending { get; } = new();

    public decimal SubTotal => Lines.Sum(l => l.NetAmount);
    public decimal GstTotal => Lines.Sum(l => l.GstAmount);
    public decimal GrandTotal => SubTotal + GstTotal;

    /// <summary>Whether any line carries GST at all. When false the totals panel says "GST exempt".</summary>
    public bool HasGst => Lines.Any(l => l.HasGst);

    /// <summary>
    /// The GSTIN of the invoice the supplier will raise, if the outlet has one on record. Shown
    /// against the GST figures so the two can be matched up at a glance.
    /// </summary>
    public string? ShopGstLabel => string.IsNullOrWhiteSpace(Shop?.GstNumber) ? null : "Shop GST " + Shop!.GstNumber;

    /// <summary>Follows <see cref="HasGst"/>.</summary>
    public bool IsGstApplicable => HasGst;

    private async Task InitialiseAsync()
    {
        if (Shop is null) return;
        IsBusy = true;
        try
        {
            var reference = await _reference.GetAsync(IReferenceData.Fresh);
            _allProducts = reference.Products.ToList();
            OnPropertyChanged(nameof(FilteredProducts));

            await RefreshGeofenceAsync();
            await RefreshMandatoryAsync();
            RefreshCreditWarning();
        }
        catch (FieldOfflineException ex)
        {
            GeofenceMessage = ex.Message;
            CanCapture = false;
            CanSetShopLocation = false;
        }
        catch (Exception ex)
        {
            GeofenceMessage = "This shop could not be opened: " + ex.Message;
            CanCapture = false;
            CanSetShopLocation = false;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Whether the signed-in user is ASM/ABM/Field HQ. Read once and remembered for this screen's lifetime.
    /// </summary>
    private bool? _isDeskRole;
    private async Task<bool> IsDeskRoleAsync()
    {
        if (_isDeskRole.HasValue) return _isDeskRole.Value;
        var user = await _auth.GetCurrentUserAsync();
        _isDeskRole = user?.Role is
            Core.Enums.UserRole.Asm or Core.Enums.UserRole.Abm or Core.Enums.UserRole.FieldHq;
        return _isDeskRole.Value;
    }

    [RelayCommand]
    public async Task RefreshGeofenceAsync()
    {
        if (Shop is null) return;

        // Pin the anchor first — only ever once.
        _anchorLatitude ??= Shop.Latitude;
        _anchorLongitude ??= Shop.Longitude;

        if (await IsDeskRoleAsync())
        {
            GeofenceMessage = "Placed from the office — location not checked.";
            CanCapture = true;
            CanSetShopLocation = false;
            return;
        }

        var check = await _capture.CheckGeofenceAsync(_anchorLatitude, _anchorLongitude);
        GeofenceMessage = check.Message;
        CanCapture = check.CanCapture;
        CanSetShopLocation = check.Result == GeofenceResult.ShopHasNoLocation && Shop.ShopId != 0;
    }

    /// <summary>
    /// Pins and saves this outlet's location, on its record rather than on any one visit.
    /// Without coordinates the geofence can't decide whether a salesman is there.
    /// </summary>
    [RelayCommand]
    private async Task SetShopLocationAsync()
    {
        if (Shop is null || Shop.ShopId == 0) return;

        IsBusy = true;
        try
        {
            var (ok, check, latitude, longitude, outcome) = await _capture.CaptureShopLocationAsync(Shop.ShopId, Shop.ShopName);

            if (!ok)
            {
                GeofenceMessage = check.Message;
                await Shell.Current.DisplayAlert("Could not set the shop location", outcome.Message, "OK");
                return;
            }

            // This outlet now has a point of its own, so it's the anchor for every later order from it.
            _anchorLatitude = latitude;
            _anchorLongitude = longitude;
            GeofenceMessage = check.Message;
            CanCapture = check.CanCapture;
            CanSetShopLocation = false;
            await Shell.Current.DisplayAlert("Shop location saved", outcome.Message, "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>Re-run whenever the shop or the line set changes, so a just-added product
    /// is seen as met rather than prompted for again.</summary>
    private async Task RefreshMandatoryAsync()
    {
        if (Shop is null) return;
        var unmet = await _capture.GetUnmetMandatorySkusAsync(
            Shop.Category,
            RouteId is 0 ? null : RouteId,
            Lines.Select(l => l.ProductId));

        MandatoryPending.Clear();
        foreach (var sku in unmet) MandatoryPending.Add(sku);

        MandatoryPrompt = unmet.Count is 0 ? null :
            "Tell the shopkeeper about: " + string.Join(", ", unmet.Select(m => $"{m.ProductName} (min {m.MinQuantity:0.##})"));
    }

    /// <summary>
    /// The outstanding figure is an estimate, so the check never blocks saving; it just tells
    /// the salesman before they've finished filling the order in.
    /// </summary>
    private void RefreshCreditWarning()
    {
        if (Shop is null || Shop.Outstanding <= 0)
        {
            CreditWarning = null;
            return;
        }

        var asOf = string.IsNullOrEmpty(Shop.OutstandingAsOfLabel) ? "" : $" ({Shop.OutstandingAsOfLabel})";
        CreditWarning = Shop.IsOverCreditLimit
            ? $"⚠ Over credit limit — outstanding ₹{Shop.Outstanding:N0} against a limit of ₹{Shop.CreditLimit!.Value:N0}{asOf}. Collect before supplying if you can."
            : $"Outstanding ₹{Shop.Outstanding:N0}{asOf}.";
    }

    [ObservableProperty] string? _creditWarning;

    [ObservableProperty] bool _canSetShopLocation;

    /// <summary>The stored location before this visit refreshed it — see RefreshGeofenceAsync.</summary>
    private double? _anchorLatitude;
    private double? _anchorLongitude;

    [ObservableProperty] string _searchText = "";

    /// <summary>
    /// Filters here rather than on <see cref="Lines"/>: the product list is large and every browse
    /// needs it, while the order entry never changes its own membership except through Add/Remove.
    /// </summary>
    private List<CachedProduct> _allProducts = new();

    public IEnumerable<CachedProduct> FilteredProducts =>
        string.IsNullOrWhiteSpace(SearchText)
            ? _allProducts.Take(50)
            : _allProducts.Where(p => p.Matches(SearchText.Trim())).Take(50);

    partial void OnSearchTextChanged(string value) => OnPropertyChanged(nameof(FilteredProducts));

    /// <summary>The product being priced. A product with several packs resolves to one once a variant is picked.</summary>
    [ObservableProperty] CachedProduct? _selectedProduct;
    [ObservableProperty] int _selectedVariantIndex;
    [ObservableProperty] string? _offeredPrice;
    [ObservableProperty] string _quantityText = "1";

    partial void OnSelectedProductChanged(CachedProduct? value)
    {
        VariantOptions.Clear();
        foreach (var option in BuildVariantOptions(value!)) VariantOptions.Add(option);
        SelectedVariantIndex = 0;

        QuantityText = value is null
            ? "1"
            : (MandatoryPending.FirstOrDefault(m => m.ProductId == value.Id)?.MinQuantity ?? 1m).ToString("0.##");

        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(HasVariantChoice));
        OnPropertyChanged(nameof(SelectionTitle));
        SeedOfferedPrice();
    }

    partial void OnSelectedVariantIndexChanged(int value) => SeedOfferedPrice();

    public ObservableCollection<VariantOption> VariantOptions { get; } = new();

    public bool HasSelection => SelectedProduct is not null;

    /// <summary>Whether there is any real choice to make, vs a product that came from the API with one pack and no variant row.</summary>
    public bool HasVariantChoice => VariantOptions.Count > 1;

    public VariantOption? SelectedVariant => SelectedVariantIndex >= 0 && SelectedVariantIndex < VariantOptions.Count
        ? VariantOptions[SelectedVariantIndex]
        : VariantOptions.FirstOrDefault();

    public string MrpLabel => SelectedVariant is { Mrp: > 0 } v ? $"{v.Mrp:N2}" : "—";
    public string UnitLabel => SelectedVariant?.Unit is { Length: > 0 } u ? u : "—";
    public string QuantityCaption => SelectedVariant?.Unit is { Length: > 0 } u ? $"Quantity ({u})" : "Quantity";

    public string SelectionTitle => SelectedProduct?.Title ?? "";
    public string SelectionSubtitle => SelectedVariant is { } v
        ? $"{v.Label}{(v.Unit is { Length: > 0 } u ? " · " + u : "")}"
        : "";

    private void SeedOfferedPrice()
    {
        OnPropertyChanged(nameof(SelectedVariant));
        OnPropertyChanged(nameof(MrpLabel));
        OnPropertyChanged(nameof(UnitLabel));
        OnPropertyChanged(nameof(QuantityCaption));
        OnPropertyChanged(nameof(SelectionSubtitle));

        OfferedPrice = SelectedVariant?.SellingPrice.ToString("0.##");
    }

    private List<VariantOption> BuildVariantOptions(CachedProduct product)
    {
        return ProductPackOptions.Build(product, Shop?.Category);
    }

    [RelayCommand]
    private void SelectProduct(CachedProduct? product) => SelectedProduct = product;

    [RelayCommand]
    private async Task AddToOrderAsync()
    {
        var product = SelectedProduct;
        var variant = SelectedVariant;
        if (product is null || variant is null) return;

        if (!decimal.TryParse(QuantityText, out var quantity) || quantity <= 0)
        {
            await Shell.Current.DisplayAlert("Quantity", "Enter how many are being ordered.", "OK");
            return;
        }
        if (!decimal.TryParse(OfferedPrice, out var rate) || rate <= 0)
        {
            await Shell.Current.DisplayAlert("Offered price", "Enter the price agreed with the shop.", "OK");
            return;
        }

        // The same pack twice is one line at the new rate, not two lines — a second tap
        // or a second selection of it is an adjustment, not a separate order line.
        var existing = Lines.FirstOrDefault(l => l.ProductId == product.Id && l.VariantId == variant.VariantId);
        if (existing is not null)
        {
            existing.Quantity += quantity;
            existing.SellingPrice = rate;
            RefreshTotals();
            ClearSelection();
            await RefreshMandatoryAsync();
            return;
        }

        var mandatory = MandatoryPending.FirstOrDefault(m => m.ProductId == product.Id);
        var line = new OrderLineItem
        {
            ProductId = product.Id,
            ProductName = product.Title,
            VariantId = variant.VariantId,
            VariantLabel = variant.VariantId is int ? variant.Label : null,
            Sku = variant.Sku,
            Unit = variant.Unit,
            Mrp = variant.Mrp,
            GstPercent = product.IsGstApplicable ? product.GstRatePercent : 0,
            SellingPrice = rate,
            DiscountPercent = 0,
            Quantity = quantity,
            IsMandatory = mandatory is not null,
        };
        // Forwards the line's own changes up to the parent, which is what keeps the running
        // totals honest when a quantity or rate is edited after the line is added.
        line.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(OrderLineItem.LineTotal)) RefreshTotals(); };
        Lines.Add(line);
        RefreshTotals();
        ClearSelection();
        await RefreshMandatoryAsync();
    }

    private void ClearSelection()
    {
        SelectedProduct = null;
        SearchText = "";
    }

    private void RefreshTotals()
    {
        OnPropertyChanged(nameof(SubTotal));
        OnPropertyChanged(nameof(GstTotal));
        OnPropertyChanged(nameof(GrandTotal));
        OnPropertyChanged(nameof(HasGst));
        OnPropertyChanged(nameof(IsGstApplicable));
    }

    [RelayCommand]
    private async Task RemoveLineAsync(OrderLineItem? line)
    {
        if (line is null) return;
        Lines.Remove(line);
        RefreshTotals();
        await RefreshMandatoryAsync();
    }

    [RelayCommand]
    private async Task SaveOrderAsync()
    {
        if (Shop is null || Lines.Count == 0) return;

        // A line with no quantity entered reads as an order for nothing; a line with a zero rate
        // reads as a free sample. Both are far more often a half-finished entry than intent — catch
        // them here. A line can be removed before saving.
        var emptyQty = Lines.Where(l => l.Quantity <= 0).Select(l => l.ProductName).ToList();
        if (emptyQty.Count > 0)
        {
            await Shell.Current.DisplayAlert("Quantity missing",
                "Enter a quantity for:\n\n" + string.Join("\n", emptyQty) + "\n\nRemove the line if it was added by mistake.", "OK");
            return;
        }
        var zeroRate = Lines.Where(l => l.SellingPrice <= 0).Select(l => l.ProductName).ToList();
        if (zeroRate.Count > 0)
        {
            await Shell.Current.DisplayAlert("Rate missing",
                "Enter a rate for:\n\n" + string.Join("\n", zeroRate), "OK");
            return;
        }

        IsBusy = true;
        try
        {
            var items = Lines.Select(l => new SyncOrderItemDto(
                l.ProductId, l.Sku, l.ProductName, l.Quantity, l.Mrp, l.SellingPrice, l.DiscountPercent, l.GstPercent,
                l.IsMandatory, l.VariantId, l.VariantLabel, l.Unit)).ToList();

            var (ok, geofence, _, outcome) = await _capture.CaptureOrderAsync(
                Shop.ShopId == 0 ? null : Shop.ShopId,
                null,
                _anchorLatitude ?? Shop.Latitude,
                _anchorLongitude ?? Shop.Longitude,
                items,
                deliveryDate: DeliveryDate,
                notes: Notes,
                isGstApplicable: IsGstApplicable,
                shopNameForSummary: Shop.ShopName,
                ct: default,
                // Office staff are not standing in the shop — the geofence never applied to them
                // and would otherwise block saving outright.
                bypassGeofence: await IsDeskRoleAsync());

            if (!ok)
            {
                if (!geofence.CanCapture) { GeofenceMessage = geofence.Message; CanCapture = false; }
                await Shell.Current.DisplayAlert("Cannot save order", outcome.Message, "OK");
                return;
            }

            await Shell.Current.DisplayAlert("Order saved", outcome.Message, "OK");
            if (outcome.ServerId is { } savedOrderId)
            {
                await Shell.Current.GoToAsync("..");
                await Shell.Current.GoToAsync($"shoporderdetail?orderId={savedOrderId}&justSaved=true");
            }
            else
            {
                await Shell.Current.GoToAsync("..");
            }
        }
        finally
        {
            IsBusy = false;
        }
    }
}
