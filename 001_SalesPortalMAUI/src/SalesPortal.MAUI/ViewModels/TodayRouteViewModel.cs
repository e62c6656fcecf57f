using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core;
using Time = SalesPortal.Core.Time;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Drives the Today-tab home screen.  Reads the cached reference dataset and
/// filters to routes scheduled for today's IST day-of-week.  Outstanding is
/// surfaced per shop so the field rep can prioritise collections before the
/// next visit.
///
/// Every shop not on today's route is appended after the route's shops, so
/// the rep still sees their customers even when no route is scheduled.
/// </summary>
public partial class TodayRouteViewModel : ObservableObject
{
    private readonly IReferenceData                reference;
    private readonly IOrderCaptureService          orderCapture;
    private readonly IFeatureStateService          features;
    public  DayCheckInViewModel                    CheckIn { get; }

    /// <summary>Shop registration rides with the capture features.</summary>
    public bool CanRegisterShop => FeatureGate.Can(features, "shop_register");

    /// <summary>Order entry from a shop card is a capture feature in its own right.</summary>
    public bool CanTakeOrder => FeatureGate.Can(features, "order_capture");

    public TodayRouteViewModel(IReferenceData reference, IOrderCaptureService orderCapture,
                               IFeatureStateService features, DayCheckInViewModel checkIn)
    {
        this.reference    = reference;
        this.orderCapture = orderCapture;
        this.features     = features;
        CheckIn = checkIn;
    }

    [ObservableProperty] private string _routeName = "No route today";
    [ObservableProperty] private string _dayLabel  = "";
    [ObservableProperty] private int    _shopCount;
    [ObservableProperty] private bool   _isBusy;
    [ObservableProperty] private bool   _isRefreshing;
    [ObservableProperty] private bool   _hasRoute;
    [ObservableProperty] private string? _statusMessage;

    public ObservableCollection<RouteShopItem> Shops { get; } = new();

    private int? _routeId;
    public int? RouteId => _routeId;

    /// <summary>
    /// Serialises LoadAsync calls so overlapping refreshes don't interleave.
    /// </summary>
    private readonly SemaphoreSlim _loadGate = new(1, 1);

    [RelayCommand]
    public async Task LoadAsync()
    {
        await _loadGate.WaitAsync();
        await MainThread.InvokeOnMainThreadAsync(() => IsBusy = true);
        try
        {
            try
            {
                DayLabel = Time.Ist.Now.ToString("dddd, dd MMM");

                Reference data = await reference.GetAsync(IReferenceData.Fresh);
                await MainThread.InvokeOnMainThreadAsync(() => StatusMessage = null);

                // Day-of-week is 0–6 (Sun–Sat).
                var today = (int)Time.Ist.Now.DayOfWeek;
                var matchingRoute = data.Routes
                    .FirstOrDefault(r => r.DaysCsv
                        .Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(int.Parse)
                        .Contains(today));

                var items = new List<RouteShopItem>();

                if (matchingRoute is null)
                {
                    HasRoute  = false;
                    _routeId  = null;
                    RouteName = "No route scheduled today";
                }
                else
                {
                    HasRoute  = true;
                    _routeId  = matchingRoute.Id;
                    RouteName = matchingRoute.Name;

                    foreach (var s in data.ShopsOnRoute(matchingRoute.Id))
                    {
                        items.Add(new RouteShopItem
                        {
                            ShopId     = s.ShopId,
                            ShopName   = s.ShopName,
                            OwnerName  = s.OwnerName,
                            Phone      = s.Phone,
                            Category   = s. Category,
                            Address    = s.Address,
                            Latitude   = s.Latitude,
                            Longitude  = s.Longitude,
                            Outstanding   = s.Outstanding,
                            CreditLimit   = s.CreditLimit,
                            OutstandingAsOf = s.OutstandingAsOf,
                        });
                    }
                }

                // Include every shop not already on today's route so the
                // screen is never empty.
                var routedIds = items.Select(i => i.ShopId).ToHashSet();
                foreach (var s in data.Shops)
                    if (routedIds.Add(s.ShopId))
                    {
                        items.Add(new RouteShopItem
                        {
                            ShopId   = s.ShopId,
                            ShopName = s.ShopName,
                            OwnerName = s.OwnerName,
                            Phone    = s.Phone,
                            Category = s.Category,
                            Address  = s.Address,
                            Latitude  = s.Latitude,
                            Longitude = s.Longitude,
                            Outstanding   = s.Outstanding,
                            CreditLimit   = s.CreditLimit,
                            OutstandingAsOf = s.OutstandingAsOf,
                        });
                    }

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Shops.Clear();
                    foreach (var item in items) Shops.Add(item);
                    ShopCount = Shops.Count;
                });
            }
            catch (FieldOfflineException ex)
            {
                await MainThread.InvokeOnMainThreadAsync(() => StatusMessage = ex.Message);
            }
        }
        finally
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                IsBusy = false;
                IsRefreshing = false;
            });
            _loadGate.Release();
        }
    }

    [RelayCommand]
    private async Task OpenShopAsync(RouteShopItem? shop)
    {
        // Re-check the flag on tap so a revoked grant can't be used from a
        // card already on screen.
        if (shop is null || !CanTakeOrder) return;
        await Shell.Current.GoToAsync("fieldorder", new Dictionary<string, object>
        {
            ["Shop"]    = shop,
            ["RouteId"] = _routeId ?? 0,
        });
    }

    /// <summary>Opens the order history for this shop.</summary>
    [RelayCommand]
    private async Task ViewOrdersAsync(RouteShopItem? shop)
    {
        if (shop is null || shop.ShopId == 0) return;
        await Shell.Current.GoToAsync($"shoporders?shopId={shop.ShopId}");
    }

    /// <summary>Opens the shop's detail page, as its card on Shops does.</summary>
    [RelayCommand]
    private static Task ViewShopAsync(RouteShopItem? shop) => FieldShopsViewModel.ViewShopAsync(shop);

    /// <summary>Opens the shop's saved location in the maps app, as its card on Shops does.</summary>
    [RelayCommand]
    private static Task ShowOnMapAsync(RouteShopItem? shop) => FieldShopsViewModel.ShowOnMapAsync(shop);

    /// <summary>
    /// Lays today's located shops on the map page in beat mode.
    /// </summary>
    [RelayCommand]
    private async Task OpenMapAsync()
    {
        var located = Shops.Where(s => s.HasLocation).ToList();
        if (located.Count == 0)
        {
            StatusMessage = Shops.Count == 0
                ? "There are no shops on today's beat to map."
                : "None of today's shops has a saved location yet, so there is nothing to map.";
            return;
        }

        var stops = located.Select(s => new MapStop
        {
            Id       = s.ShopId,
            Name     = s.ShopName,
            Subtitle = s.Subtitle,
            Note     = s.HasOutstanding ? s.OutstandingLabel : null,
            Latitude  = s.Latitude!.Value,
            Longitude = s.Longitude!.Value,
            Payload  = s,
        }).ToList();

        await Shell.Current.GoToAsync("fieldmap",
            new Dictionary<string, object>
            {
                ["Mode"]        = "beat",
                ["Title"]       = RouteName,
                ["RouteId"]     = _routeId ?? 0,
                ["Stops"]       = stops,
                ["Unlocated"]   = Shops.Count - located.Count,
            });
    }

    /// <summary>Records a visit to a shop where nothing was sold.</summary>
    [RelayCommand]
    private async Task LogNoSaleAsync(RouteShopItem? shop)
    {
        if (shop is null || !CanTakeOrder) return;
        await NoSaleFlow.RunAsync(orderCapture, shop.ShopId, shop.ShopName,
                                  shop.Latitude, shop.Longitude);
    }

    /// <summary>
    /// Opens the shop-registration form.
    /// </summary>
    [RelayCommand]
    private async Task RegisterShopAsync()
    {
        if (!CanRegisterShop) return;
        await Shell.Current.GoToAsync("fieldnewshop");
    }
}

/// <summary>
/// A shop card on the route list.
/// </summary>
public partial class RouteShopItem : ObservableObject
{
    /// <summary>Shop name.</summary>
    public string   ShopName  { get; init; } = "";
    public int      ShopId    { get; init; }
    public string?  OwnerName { get; init; }
    public string?  Phone     { get; init; }
    public string?  Category  { get; init; }
    public string?  Address   { get; init; }
    public string? GstNumber { get; init; }
    public double?  Latitude  { get; init; }
    public double?  Longitude { get; init; }

    // Distance from the rep's current position. Null leaves the caption empty.
    [ObservableProperty]
    private double? _metresFromMe;

    partial void OnMetresFromMeChanged(double? value) =>
        OnPropertyChanged(nameof(DistanceLabel));

    public string DistanceLabel => MetresFromMe switch
    {
        null     => "",
        < 1000   => $"{MetresFromMe:0} m away",
        var km when MetresFromMe is { } => $"{km / 1000:0.#} km away",
    };

    /// <summary>
    /// Ledger balance.  Positive = the shop owes us;
    /// negative = they are in advance.
    /// </summary>
    public decimal Outstanding { get; init; }

    /// <summary>Null = no limit configured for this shop.</summary>
    public decimal? CreditLimit { get; init; }

    /// <summary>As-of timestamp of the balance.</summary>
    public DateTime? OutstandingAsOf { get; init; }

    /// <summary>True when there is something to collect.</summary>
    public bool HasOutstanding => Outstanding > 0;

    /// <summary>True when a credit limit is set and the balance has crossed it.</summary>
    public bool IsOverCreditLimit => CreditLimit.HasValue && Outstanding > CreditLimit.Value;

    public string OutstandingLabel => Outstanding switch
    {
        > 0 => $"Outstanding ₹{Outstanding:N0}",
        < 0 => $"In advance ₹{-Outstanding:N0}",
        _   => "No dues",
    };

    /// <summary>"as of 22 May 21:14" — empty when there's no timestamp.</summary>
    public string OutstandingAsOfLabel => OutstandingAsOf is { } at
        ? $"as of {Time.Ist.ToIst(at):dd MMM HH:mm}"
        : "";

    public string Subtitle => string.Join(" · ", new[]
    {
        OwnerName, Phone, Address,
    }.Where(s => !string.IsNullOrWhiteSpace(s)));

    public bool HasLocation => Latitude.HasValue && Longitude.HasValue;
    public bool HasNoLocation => !HasLocation;
}
