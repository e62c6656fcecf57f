using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Layouts;
using SalesPortal.Core.Geo;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// The salesman's shops: those on their beats and those on none.
///
/// <para><b>The value of the screen is the list being already sorted.</b> An
/// alphabetical list is a directory; a salesman does not need a directory, they
/// need to know which shop is owed money they have not asked for. So this hands
/// them the shops owed the most first, or the shop nearest them, and says which.</para>
///
/// <para><b>Name order is the fallback, and it says so.</b> Distance needs a GPS
/// fix, outstanding needs the cached figure to exist, and either may honestly be
/// missing. When no position can be had the list is <i>not</i> quietly returned
/// to A–Z looking like nothing happened: it drops to name order and
/// <see cref="SortNote"/> explains why. Shops with no location are listed last,
/// and counted.</para>
/// </summary>
public partial class FieldShopsViewModel(
    IReferenceData reference,
    IOrderCaptureService orderCapture,
    IFeatureStateService features) : ObservableObject
{
    private readonly IReferenceData _reference = reference;
    private readonly IOrderCaptureService _orderCapture = orderCapture;
    private readonly IFeatureStateService _features = features;

    /// <summary>What that person allows. The buttons ask; the gateway on each
    /// action is the enforcement.</summary>
    public bool CanRegisterShop => FeatureGate.Can(_features, "shop_register");
    public bool CanTakeOrder => FeatureGate.Can(_features, "order_capture");

    // ---- State ----------------------------------------------------------

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string _searchText = "";
    [ObservableProperty] private string? _statusMessage;

    [ObservableProperty]
    private int _selectedSortIndex;

    // A note about the order — empty when the order is simply what was asked for
    // (say so — don't pretend the order is distance when it
    // isn't). Shown whenever it isn't empty, whichever option is picked, so a
    // salesman who picked "Nearest" never sees a silently alphabetical list.
    [ObservableProperty] private string? _sortNote;

    /// <summary>
    /// The beats the list can be cut down to, rebuilt on every load: "All shops" first,
    /// and "Not on any beat" last when some shop is on none.
    /// </summary>
    public ObservableCollection<string> BeatOptions { get; } = new() { "All shops" };
    [ObservableProperty] private int _selectedBeatIndex;

    /// <summary>Route id per <see cref="BeatOptions"/> row; null is the unfiltered row,
    /// 0 the shops on no beat.</summary>
    private readonly List<int?> _beatIds = [null];

    /// <summary>The beats each shop is on, by shop id — several beats can name one shop. Kept
    /// on every pull rather than displayed: the list needs to know which beat each shop is on
    /// before anyone picks a filter.</summary>
    private readonly System.Collections.Generic.Dictionary<int, List<int>> _routesByShop = [];

    /// <summary>Each beat's call order: route id to shop id to position on the beat.</summary>
    private readonly Dictionary<int, Dictionary<int, int>> _orderByRoute = [];

    private int? SelectedBeatId => SelectedBeatIndex >= 0 && SelectedBeatIndex < _beatIds.Count
        ? _beatIds[SelectedBeatIndex]
        : null;

    [ObservableProperty] private string? _beatNote;

    /// <summary>The map button's caption: the picked beat's name, or the whole list.</summary>
    public string BeatMapLabel => SelectedBeatIndex > 0 && SelectedBeatIndex < BeatOptions.Count
        ? "🗺 Map " + BeatOptions[SelectedBeatIndex]
        : "🗺 Map these shops";

    /// <summary>
    /// Only one load in flight. <see cref="ApplySortAsync"/> awaits a GPS fix, so with
    /// this view-model now long-lived a refresh can still be working when the list resets:
    /// two loads each clear and append, and the shops double up.
    /// </summary>
    private readonly SemaphoreSlim _loadGate = new(1, 1);

    // Shorter search terms don't filter the list.
    private const int MinSearchLength = 3;
    private string? _appliedSearch;

    /// <summary>The sort choices, in <see cref="SelectedSortIndex"/> order.</summary>
    public IReadOnlyList<string> SortOptions { get; } =
    [
        "Name (A-Z)", "Most outstanding", "Nearest first", "Name (Z-A)",
    ];

    partial void OnSearchTextChanged(string value)
    {
        // Re-sort only when the term that actually filters has changed.
        var term = EffectiveSearch;
        if (string.Equals(term, _appliedSearch, StringComparison.CurrentCultureIgnoreCase))
            return;
        _appliedSearch = term;
        _ = ApplySortAsync();
    }

    partial void OnSelectedSortIndexChanged(int value)
    {
        _ = ApplySortAsync();
    }

    partial void OnSelectedBeatIndexChanged(int value)
    {
        OnPropertyChanged(nameof(BeatMapLabel));
        _ = ApplySortAsync();
    }

    // ---- The list -------------------------------------------------------

    /// <summary>
    /// Every shop the reference data holds, on a beat or not, deduplicated — a shop on two
    /// beats is one row, not two; the first beat to name it supplies the row.
    /// </summary>
    private readonly List<RouteShopItem> _all = [];

    public ObservableCollection<RouteShopItem> Shops { get; } = new();

    /// <summary>
    /// Pull the reference data and rebuild the shops, the beats and each beat's call order.
    /// Offline, the list stays as it was and the reason is shown.
    /// </summary>
    [RelayCommand]
    public async Task LoadAsync()
    {
        await _loadGate.WaitAsync();
        await MainThread.InvokeOnMainThreadAsync(() => IsBusy = true);
        try
        {
            try
            {
                var data = await _reference.GetAsync(IReferenceData.Fresh, default);
                await MainThread.InvokeOnMainThreadAsync(() => StatusMessage = null);

                var items = new List<RouteShopItem>();
                var beatNames = new List<(int Id, string Label)>();
                var routesByShop = new Dictionary<int, List<int>>();
                var orderByRoute = new Dictionary<int, Dictionary<int, int>>();
                var seen = new HashSet<int>();

                foreach (var route in data.Routes)
                {
                    beatNames.Add((route.Id, BeatLabel(route)));
                    var order = orderByRoute[route.Id] = new Dictionary<int, int>();
                    var position = 0;
                    foreach (var stop in data.ShopsOnRoute(route.Id))
                    {
                        order[stop.ShopId] = position++;
                        if (!routesByShop.TryGetValue(stop.ShopId, out var routes))
                            routesByShop[stop.ShopId] = routes = new List<int>();
                        routes.Add(route.Id);

                        if (seen.Add(stop.ShopId))
                        {
                            items.Add(new RouteShopItem
                            {
                                ShopId = stop.ShopId,
                                ShopName = stop.ShopName,
                                OwnerName = stop.OwnerName,
                                Phone = stop.Phone,
                                Category = stop.Category,
                                Address = stop.Address,
                                Latitude = stop.Latitude,
                                Longitude = stop.Longitude,
                                Outstanding = stop.Outstanding,
                                CreditLimit = stop.CreditLimit,
                                OutstandingAsOf = stop.OutstandingAsOf,
                            });
                        }
                    }
                }

                // Shops on no beat still belong in the list.
                foreach (var shop in data.Shops)
                {
                    if (seen.Add(shop.ShopId))
                    {
                        items.Add(new RouteShopItem
                        {
                            ShopId = shop.ShopId,
                            ShopName = shop.ShopName,
                            OwnerName = shop.OwnerName,
                            Phone = shop.Phone,
                            Category = shop.Category,
                            Address = shop.Address,
                            Latitude = shop.Latitude,
                            Longitude = shop.Longitude,
                            Outstanding = shop.Outstanding,
                            CreditLimit = shop.CreditLimit,
                            OutstandingAsOf = shop.OutstandingAsOf,
                        });
                    }
                }

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _all.Clear();
                    _all.AddRange(items);

                    _routesByShop.Clear();
                    foreach (var (shopId, routes) in routesByShop)
                        _routesByShop[shopId] = routes;

                    _orderByRoute.Clear();
                    foreach (var (routeId, order) in orderByRoute)
                        _orderByRoute[routeId] = order;

                    // Keep the picked beat across the reload when it still exists.
                    var previous = SelectedBeatId;
                    BeatOptions.Clear();
                    _beatIds.Clear();
                    BeatOptions.Add("All shops");
                    _beatIds.Add(null);
                    foreach (var (id, label) in beatNames)
                    {
                        BeatOptions.Add(label);
                        _beatIds.Add(id);
                    }
                    if (items.Any(shop => !routesByShop.ContainsKey(shop.ShopId)))
                    {
                        BeatOptions.Add("Not on any beat");
                        _beatIds.Add(0);
                    }

                    var index = _beatIds.IndexOf(previous);
                    SelectedBeatIndex = index >= 0 ? index : 0;
                });

                await ApplySortAsync();
            }
            catch (FieldOfflineException ex)
            {
                var message = ex.Message;
                await MainThread.InvokeOnMainThreadAsync(() => StatusMessage = message);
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

    // ---- Sort, search, and the distance figure ---------------------------

    /// <summary>
    /// Order <see cref="Shops"/> from <see cref="_all"/>. Asynchronous because the
    /// fix isn't synchronous; a broken fix or no fix leaves the fields null and the
    /// list visibly falls back rather than stranding the spinner.
    /// </summary>
    private async Task ApplySortAsync()
    {
        var visible = Filtered().ToList();

        // 2 is "nearest first" in SortOptions.
        var byDistance = SelectedSortIndex == 2;
        string? note = null;

        if (byDistance)
        {
            var location = await CurrentPositionAsync();
            if (location is null)
            {
                note = "Could not get your position, so these are in name order.";
                byDistance = false;
            }
            else
            {
                foreach (var shop in visible)
                {
                    shop.MetresFromMe = shop.HasLocation
                        ? GeoMath.DistanceMetres(
                            location.Latitude, location.Longitude,
                            shop.Latitude!.Value, shop.Longitude!.Value)
                        : null;
                }

                var without = visible.Count(shop => !shop.HasLocation);
                if (without > 0)
                    note = without == 1
                        ? "1 shop has no location and is listed last."
                        : $"{without} shops have no location and are listed last.";
            }
        }
        else
        {
            // Clear any figure left by an earlier pass; the row only shows it
            // under the distance sort and a stale number there is worse than none.
            foreach (var shop in visible)
                shop.MetresFromMe = null;
        }

        // With a beat picked and no other order asked for, the beat's call order comes
        // first and the name breaks ties.
        IOrderedEnumerable<RouteShopItem> ordered = SelectedSortIndex switch
        {
            1 => visible.OrderByDescending(shop => shop.Outstanding).ThenBy(shop => shop.ShopName, StringComparer.CurrentCultureIgnoreCase),
            2 when byDistance => visible.OrderBy(shop => shop.MetresFromMe ?? double.MaxValue).ThenBy(shop => shop.ShopName, StringComparer.CurrentCultureIgnoreCase),
            3 => visible.OrderByDescending(shop => shop.ShopName, StringComparer.CurrentCultureIgnoreCase),
            _ when SelectedBeatId is > 0 => visible.OrderBy(shop => BeatPosition(shop.ShopId)).ThenBy(shop => shop.ShopName, StringComparer.CurrentCultureIgnoreCase),
            _ => visible.OrderBy(shop => shop.ShopName, StringComparer.CurrentCultureIgnoreCase),
        };

        var orderedShops = ordered.ToList();
        var beatNote = BeatNoteFor(orderedShops.Count);

        // Set on the UI thread, the notes and the list together.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            SortNote = note;
            BeatNote = beatNote;
            Shops.Clear();
            foreach (var shop in orderedShops)
                Shops.Add(shop);
        });
    }

    /// <summary>Beat filtering is one rule: a shop is shown when no beat is asked for, or when
    /// it sits on the asked-for beat. The search term then narrows that.</summary>
    private IEnumerable<RouteShopItem> Filtered()
    {
        IEnumerable<RouteShopItem> source = SelectedBeatId switch
        {
            null => _all,
            0 => _all.Where(shop => !_routesByShop.ContainsKey(shop.ShopId)),
            // A TryGetValue failure is `false`, so the suppression is honest — a missing entry
            // is an empty beat, not a dereference.
            var beat => _all.Where(shop => _routesByShop.TryGetValue(shop.ShopId, out var routes) && routes.Contains(beat!.Value)),
        };

        var term = EffectiveSearch;
        return term is null ? source : source.Where(shop =>
            Contains(shop.ShopName, term)
            || Contains(shop.OwnerName, term)
            || Contains(shop.Phone, term));

        static bool Contains(string field, string term) =>
            !string.IsNullOrEmpty(field) && field.Contains(term, StringComparison.CurrentCultureIgnoreCase);
    }

    private string? EffectiveSearch
    {
        get
        {
            var term = SearchText?.Trim();
            return term is not null && term.Length >= MinSearchLength ? term : null;
        }
    }

    int BeatPosition(int shopId) =>
        SelectedBeatId is > 0 && _orderByRoute.TryGetValue(SelectedBeatId.Value, out var order)
        && order.TryGetValue(shopId, out var position)
            ? position
            : int.MaxValue;

    /// <summary>
    /// What the picked beat filter shows; nothing when no beat is picked.
    /// </summary>
    private string? BeatNoteFor(int count)
    {
        return SelectedBeatId switch
        {
            null => null,
            // Absence is the information here, not a bug — so say what it is
            // instead of saying nothing.
            0 => count == 0 ? null
                : count == 1 ? "1 shop is on no beat — nobody is scheduled to call on it."
                : $"{count} shops are on no beat — nobody is scheduled to call on them.",
            _ => count == 0 ? "This beat has no shops on it yet."
                : count == 1 ? "1 shop on this beat."
                : $"{count} shops on this beat, in call order.",
        };
    }

    /// <summary>The beat's name followed by its days ("Mon, Thu"), or just the name when
    /// no day can be read.</summary>
    private static string BeatLabel(CachedRoute route)
    {
        var days = route.DaysCsv
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(day => int.TryParse(day, out var number) ? number : -1)
            .Where(number => number >= 0 && number <= 6)
            .OrderBy(number => number)
            .Select(number => ((DayOfWeek)number).ToString().Substring(0, 3))
            .ToList();

        return days.Count == 0
            ? route.Name
            : route.Name + " · " + string.Join(", ", days);
    }

    /// <summary>A list is for working; a map is for finding. Put the day on a map, or
    /// one beat's shops. The shops that are
    /// mapped are <see cref="Shops"/> exactly, so a search or a filter that narrows
    /// the list narrows the map with it.</summary>
    [RelayCommand]
    private async Task OpenBeatMapAsync()
    {
        if (Shell.Current is null) return;

        var located = Shops.Where(shop => shop.HasLocation).ToList();
        if (located.Count == 0)
        {
            // Say which of the two it is. "Nothing to map" when the real answer
            // is "two shops have no location" would send them to the device.
            StatusMessage = Shops.Count == 0
                ? "There are no shops here to map."
                : "None of these shops has a saved location yet, so there is nothing to map.";
            return;
        }

        var stops = located.Select(shop => new MapStop
        {
            Id = shop.ShopId,
            Name = shop.ShopName,
            Subtitle = shop.Subtitle,
            Note = shop.HasOutstanding ? shop.OutstandingLabel : null,
            Latitude = shop.Latitude!.Value,
            Longitude = shop.Longitude!.Value,
            // The row itself: choosing the pin opens this shop, and rebuilds
            // nothing the list already knows.
            Payload = shop,
        }).ToList();

        var title = SelectedBeatIndex > 0 && SelectedBeatIndex < BeatOptions.Count
            ? BeatOptions[SelectedBeatIndex]
            : "Shops";

        await Shell.Current.GoToAsync("fieldmap", new Dictionary<string, object>
        {
            ["Mode"] = "beat",
            ["Title"] = title,
            ["RouteId"] = SelectedBeatId is > 0 ? SelectedBeatId.Value : 0,
            ["Stops"] = stops,
            // How many of the listed shops could not be put on the map.
            ["Unlocated"] = Shops.Count - located.Count,
        });
    }

    /// <summary>
    /// A somewhat-recent fix, then a fresh one; null on any of the ways GPS can
    /// fail — no hardware, denied terms, a cold fix that doesn't come. Flying blind
    /// then gets said once, by <see cref="ApplySortAsync"/>, whichever place noticed.
    /// </summary>
    private static async Task<Location?> CurrentPositionAsync()
    {
        try
        {
            // A recent cached fix is fine to order a list by.
            return await Geolocation.Default.GetLastKnownLocationAsync()
                ?? await Geolocation.Default.GetLocationAsync(new GeolocationRequest(
                    GeolocationAccuracy.Medium,
                    TimeSpan.FromSeconds(10)));
        }
        catch (TaskCanceledException)
        {
            // The fix did not come in time.
            return null;
        }
        catch { return null; }
    }

    /// <summary>Opens the new-shop page, when this person may register shops.</summary>
    [RelayCommand]
    private async Task RegisterShopAsync()
    {
        if (!CanRegisterShop)
            return;

        await Shell.Current.GoToAsync("fieldnewshop");
    }

    [RelayCommand]
    private async Task OpenShopAsync(RouteShopItem? shop)
    {
        if (shop is null)
            return;
        if (!CanTakeOrder)
            return;

        await Shell.Current.GoToAsync("fieldorder", new System.Collections.Generic.Dictionary<string, object>
        {
            ["Shop"] = shop,
        });
    }

    /// <summary>
    /// "Not today." Records a visit to the shop without a sale, through the shared
    /// no-sale flow, with the shop's saved location.
    /// </summary>
    [RelayCommand]
    private async Task LogNoSaleAsync(RouteShopItem? shop)
    {
        if (shop is null)
            return;
        if (!CanTakeOrder)
            return;

        await NoSaleFlow.RunAsync(_orderCapture, shop.ShopId, shop.ShopName, shop.Latitude, shop.Longitude);
    }

    /// <summary>Opens the shop's detail page.</summary>
    [RelayCommand]
    internal static async Task ViewShopAsync(RouteShopItem? shop)
    {
        if (shop is null || shop.ShopId == 0 || Shell.Current is null) return;
        await Shell.Current.GoToAsync($"shopdetail?shopId={shop.ShopId}");
    }

    /// <summary>Opens the shop's saved location in the phone's maps app.</summary>
    [RelayCommand]
    internal static async Task ShowOnMapAsync(RouteShopItem? shop)
    {
        if (shop?.Latitude is not { } lat || shop.Longitude is not { } lng) return;
        try { await Map.Default.OpenAsync(lat, lng, new MapLaunchOptions { Name = shop.ShopName }); }
        catch { /* no maps app */ }
    }
}
