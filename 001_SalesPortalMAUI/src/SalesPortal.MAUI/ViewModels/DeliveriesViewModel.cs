/*
 * Backs a day-by-day deliveries list with two views: the round, read from the local delivery
 * capture service for the selected date, and the delivered view, fetched from the API and needing
 * an internet connection. LoadAsync is the single way in. It runs one load at a time, picks a
 * loader from ShowDelivered, and each loader refills _loaded before ApplySearch rebuilds Drops in
 * memory with the search filter and sort. Changing the tab, the day or the "delivered" mode leads
 * to a reload, while changing the search or sort only rebuilds Drops from _loaded. A failed load
 * empties the list and puts the reason in StatusMessage.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using SalesPortal.Core;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

// ---------------------------------------------------------------------------
//  Deliveries list — Round | Delivered tabs + a day-navigator
// ---------------------------------------------------------------------------

[QueryProperty(nameof(Mode), "mode")]
public partial class DeliveriesViewModel : ObservableObject
{
    /// <summary>
    /// Source of the round view; the delivered view comes from _api.
    /// </summary>
    readonly IDeliveryCaptureService _deliveries;
    readonly IApiService _api;

    /// <summary>
    /// Set from the "mode" navigation query; only "delivered", in any letter case, changes
    /// anything.
    /// </summary>
    [ObservableProperty] string? _mode;
    /// <summary>
    /// Locks the page to the delivered view, hides the tabs and keeps each drop's delivery person
    /// name.
    /// </summary>
    [ObservableProperty] bool _deliveredOnly;
    [ObservableProperty] bool _isBusy;
    [ObservableProperty] bool _isRefreshing;

    public bool ShowTabs => !DeliveredOnly;

    public DeliveriesViewModel(IDeliveryCaptureService deliveries, IApiService api)
    {
        _deliveries = deliveries;
        _api = api;

        // The day navigator starts at Ist.Today and moves one day per command.
        _selectedDate = Ist.Today;
        _dayLabel = "";
        Drops = [];
        _loaded = [];
        _searchText = "";
        // The order here matches the SelectedSortIndex switch in ApplySearch: 0 keeps load order,
        // 1 sorts A-Z and 2 sorts Z-A, so the two must change together.
        SortOptions = new[] { "As scheduled", "Name (A-Z)", "Name (Z-A)" };
    }

    /// <summary>
    /// Bound by the UI and refilled only by ApplySearch; the loaders write to _loaded instead.
    /// </summary>
    public ObservableCollection<DeliveryListItem> Drops { get; }

    //  Search and sort — over the lines already loaded, no round trip ─────────

    const int MinSearchLength = 3;

    /// <summary>
    /// The full, unfiltered result of the last load; search, sort, the empty text and the map all
    /// read from it.
    /// </summary>
    readonly List<DeliveryListItem> _loaded;

    [ObservableProperty] string? _searchText;

    /// <summary>
    /// The term the list is currently filtered by, or null while it is not.
    /// Kept apart from what is typed so a list is not rebuilt on every
    /// keystroke — only when the term is complete, or when it stops being one.
    /// </summary>
    string? _appliedSearch;

    [ObservableProperty] int _selectedSortIndex;

    /// <summary>What counts as the term being searched right now.</summary>
    string? EffectiveSearch
    {
        get
        {
            string? s = SearchText?.Trim();
            // For example, "  ab " trims to "ab", which is shorter than 3, so it gives null and no
            // filtering; "abc" is used as typed; whitespace alone gives null.
            return s is not null && s.Length >= MinSearchLength ? s : null;
        }
    }

    public IReadOnlyList<string> SortOptions { get; }

    void ApplySearch()
    {
        // The term is recorded before filtering so OnSearchTextChanged can tell when it has really
        // changed.
        _appliedSearch = EffectiveSearch;

        // Case-insensitive substring match on ShopName only, under the current culture.
        IEnumerable<DeliveryListItem> view = _appliedSearch is null
            ? _loaded
            : _loaded.Where(d => d.ShopName.Contains(_appliedSearch, StringComparison.CurrentCultureIgnoreCase));

        // Any other index, including 0 or one out of range, keeps load order; OrderBy is stable,
        // so equal names stay in load order.
        view = SelectedSortIndex switch
        {
            1 => view.OrderBy(d => d.ShopName, StringComparer.CurrentCultureIgnoreCase),
            2 => view.OrderByDescending(d => d.ShopName, StringComparer.CurrentCultureIgnoreCase),
            _ => view
        };

        List<DeliveryListItem> page = view.ToList();

        // Clearing and re-adding raises a reset followed by one add per item.
        Drops.Clear();
        foreach (DeliveryListItem d in page) Drops.Add(d);
    }

    partial void OnModeChanged(string? value)
    {
        // Other values leave both flags as they are. Setting ShowDelivered starts a load through
        // OnShowDeliveredChanged, but only when it was false before.
        if (string.Equals(value, "delivered", StringComparison.OrdinalIgnoreCase))
        {
            DeliveredOnly = true;
            ShowDelivered = true;
        }
    }

    partial void OnDeliveredOnlyChanged(bool value) => OnPropertyChanged(nameof(ShowTabs));

    public bool ShowRoundView => !ShowDelivered;
    /// <summary>
    /// For example, OpenCount 4 on the round reads "4 still to deliver".
    /// </summary>
    public string CountLabel => ShowDelivered ? $"{DoneCount} delivered" : $"{OpenCount} still to deliver";

    /// <summary>
    /// What the first money figure is on a given day: on a round it is what
    /// has to be recovered; in the done view it is what was billed.
    /// </summary>
    public string FirstTotalLabel => ShowDelivered ? "Billed" : "To collect";

    /// <summary>
    /// What to say when the list is empty. Once a search is running it says
    /// the day had shops, and none was the one asked for — not that the day
    /// was empty.
    /// </summary>
    public string EmptyLabel
    {
        get
        {
            // A term that matches nothing on a day that did have drops gets its own text; an empty
            // day falls through to the plain wording.
            if (_appliedSearch is { } term && _loaded.Count > 0)
            {
                return $"No shop on this day matches “{term}”";
            }

            return ShowDelivered ? "Nothing delivered on this day" : "No deliveries for this day";
        }
    }

    /// <summary>
    /// The selected tab gets the BrandTint background and Brand text, and the other tab gets a
    /// transparent background and OnDarkMuted text. All four colours flip with ShowDelivered and
    /// are raised again in OnShowDeliveredChanged.
    /// </summary>
    public Color RoundTabBackground => ShowDelivered ? Colors.Transparent : ThemeColors.Get("BrandTint", "#0F172A");
    public Color RoundTabText => ShowDelivered ? ThemeColors.Get("OnDarkMuted", "#0F172A") : ThemeColors.Get("Brand", "#0F172A");
    public Color DoneTabBackground => ShowDelivered ? ThemeColors.Get("BrandTint", "#0F172A") : Colors.Transparent;
    public Color DoneTabText => ShowDelivered ? ThemeColors.Get("Brand", "#0F172A") : ThemeColors.Get("OnDarkMuted", "#0F172A");

    [ObservableProperty] DateTime _selectedDate;
    [ObservableProperty] string _dayLabel;

    /// <summary>
    /// OpenCount is set only by the round load and DoneCount only by the delivered load, so the
    /// count for the hidden view keeps its last value until ShowNothing zeroes both.
    /// </summary>
    [ObservableProperty] int _openCount;
    [ObservableProperty] int _doneCount;
    [ObservableProperty] decimal _totalDue;
    [ObservableProperty] decimal _totalCollected;

    [ObservableProperty] string? _statusMessage;
    [ObservableProperty] bool _showDelivered;

    partial void OnOpenCountChanged(int value) => OnPropertyChanged(nameof(CountLabel));

    partial void OnDoneCountChanged(int value) => OnPropertyChanged(nameof(CountLabel));

    /// <summary>
    /// The computed properties raise no change of their own, so each is raised here. The reload is
    /// not awaited, and LoadAsync catches its own errors.
    /// </summary>
    partial void OnShowDeliveredChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowRoundView));
        OnPropertyChanged(nameof(CountLabel));
        OnPropertyChanged(nameof(FirstTotalLabel));
        OnPropertyChanged(nameof(EmptyLabel));
        OnPropertyChanged(nameof(RoundTabBackground));
        OnPropertyChanged(nameof(RoundTabText));
        OnPropertyChanged(nameof(DoneTabBackground));
        OnPropertyChanged(nameof(DoneTabText));
        _ = LoadAsync();
    }

    /// <summary>
    /// Skips the rebuild when the effective term is unchanged. For example, with "tea" applied,
    /// typing "tea " still trims to "tea". Going from "t" to "te" keeps both null, but dropping
    /// from "tea" to "te" turns the term to null and restores the full list.
    /// </summary>
    partial void OnSearchTextChanged(string? value)
    {
        // Retyping the same three letters should not rebuild the list.
        if (string.Equals(EffectiveSearch, _appliedSearch, StringComparison.CurrentCultureIgnoreCase))
        {
            return;
        }

        ApplySearch();
        OnPropertyChanged(nameof(EmptyLabel));
    }

    /// <summary>
    /// A sort change always rebuilds Drops, with or without a search.
    /// </summary>
    partial void OnSelectedSortIndexChanged(int value) => ApplySearch();

    /// <summary>
    /// Admits one load at a time, so quick day taps queue up instead of interleaving writes to
    /// _loaded.
    /// </summary>
    readonly SemaphoreSlim _loadGate = new(1, 1);

    [RelayCommand] void ShowRound() => ShowDelivered = false;
    [RelayCommand] void ShowDone() => ShowDelivered = true;

    [RelayCommand]
    public async Task LoadAsync()
    {
        await _loadGate.WaitAsync();
        // Bound properties are changed on the main thread, here and in every later UI update.
        await MainThread.InvokeOnMainThreadAsync(() => IsBusy = true);
        try
        {
            // Full weekday name, two-digit day and short month name.
            DayLabel = SelectedDate.ToString("dddd, dd MMM");

            if (ShowDelivered)
            {
                await LoadDeliveredAsync();
                return;
            }

            await LoadRoundAsync();
        }
        catch (FieldOfflineException ex)
        {
            string message = ex.Message;
            // An offline error shows its own message unchanged.
            await MainThread.InvokeOnMainThreadAsync(() => ShowNothing(message));
        }
        catch (Exception ex)
        {
            string message = "Could not load the delivered drops: " + ex.Message;
            await MainThread.InvokeOnMainThreadAsync(() => ShowNothing(message));
        }
        finally
        {
            // The finally block runs on every path, including the early return after the delivered
            // load. The flags are cleared before the gate is released, so the next load never sees
            // stale busy flags.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                IsBusy = false;
                IsRefreshing = false;
            });
            _loadGate.Release();
        }
    }

    /// <summary>A day or view that could not be read shows none of the one before.</summary>
    private void ShowNothing(string message)
    {
        // Emptying _loaded before ApplySearch makes Drops empty too, so no drops from the previous
        // day or view stay on screen.
        _loaded.Clear();
        ApplySearch();
        OnPropertyChanged(nameof(EmptyLabel));
        OpenCount = DoneCount = 0;
        TotalDue = TotalCollected = 0m;
        StatusMessage = message;
    }

    private async Task LoadRoundAsync()
    {
        // The round comes from the capture service with no connectivity check.
        List<CachedDelivery> cached = await _deliveries.GetForDateAsync(SelectedDate);

        List<DeliveryListItem> items = [];
        foreach (CachedDelivery c in cached)
        {
            // EffectiveStatus is cast straight to DeliveryStatus, so the two must share numeric
            // values.
            items.Add(new DeliveryListItem
            {
                Id = c.Id,
                ScheduledDate = c.ScheduledDate,
                ShopName = c.ShopName,
                ShopPhone = c.ShopPhone,
                ShopAddress = c.ShopAddress,
                ShopLatitude = c.ShopLatitude,
                ShopLongitude = c.ShopLongitude,
                BillNumber = c.BillNumber,
                AmountDue = c.AmountDue,
                AmountCollected = c.AmountCollected,
                Status = (DeliveryStatus)c.EffectiveStatus
            });
        }

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            _loaded.Clear();
            _loaded.AddRange(items);
            ApplySearch();
            OnPropertyChanged(nameof(EmptyLabel));

            // TotalDue counts only open drops, while TotalCollected sums every drop. For example,
            // open drops due 500 and 300 and a done drop that collected 800 give OpenCount 2,
            // TotalDue 800, and TotalCollected 800 plus whatever the open drops collected.
            OpenCount = items.Count(d => d.IsOpen);
            TotalDue = items.Where(d => d.IsOpen).Sum(d => d.AmountDue);
            TotalCollected = items.Sum(d => d.AmountCollected);
            StatusMessage = null;
        });
    }

    private async Task LoadDeliveredAsync()
    {
        // The FieldOfflineException is caught in LoadAsync, which shows this text through
        // ShowNothing.
        if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
        {
            throw new FieldOfflineException("This needs a connection. Move to where you have signal and pull down to try again.");
        }

        // The day is sent as yyyy-MM-dd, and a null response is treated as no drops.
        List<CompletedDropDto> rows = await _api.GetAsync<List<CompletedDropDto>>(
            $"field/my-deliveries/completed?date={SelectedDate:yyyy-MM-dd}") ?? [];

        // ScheduledDate comes from the selected day rather than the row, and the name is kept only
        // in DeliveredOnly mode.
        List<DeliveryListItem> items = rows.Select(r => new DeliveryListItem
        {
            Id = r.DeliveryId,
            ScheduledDate = SelectedDate,
            ShopName = r.ShopName,
            ShopPhone = r.ShopPhone,
            ShopAddress = r.ShopAddress,
            BillNumber = r.BillNumber,
            AmountDue = r.Billed,
            AmountCollected = r.Collected,
            Status = r.Status,
            IsCompleted = true,
            DeliveredAt = r.DeliveredAt,
            ReturnedValue = r.ReturnedValue,
            StillOwed = r.StillOwed,
            DeliveryPersonName = DeliveredOnly ? r.DeliveryPersonName : null
        }).ToList();

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            _loaded.Clear();
            _loaded.AddRange(items);
            ApplySearch();
            OnPropertyChanged(nameof(EmptyLabel));

            // Here TotalDue is the billed total across all rows, which FirstTotalLabel shows as
            // "Billed".
            DoneCount = items.Count;
            TotalDue = items.Sum(d => d.AmountDue);
            TotalCollected = items.Sum(d => d.AmountCollected);
            StatusMessage = null;
        });
    }

    [RelayCommand]
    private async Task PreviousDayAsync()
    {
        // Changing SelectedDate alone starts no load, so each day command reloads explicitly.
        SelectedDate = SelectedDate.AddDays(-1);
        await LoadAsync();
    }

    [RelayCommand]
    private async Task NextDayAsync()
    {
        SelectedDate = SelectedDate.AddDays(1);
        await LoadAsync();
    }

    [RelayCommand]
    private async Task OpenDropAsync(DeliveryListItem? drop)
    {
        if (drop is null) return;

        // Only delivered-view items set IsCompleted, so they open the delivered-drop page and
        // round items open the detail page.
        await Shell.Current.GoToAsync(
            drop.IsCompleted ? "delivereddrop" : "deliverydetail",
            new Dictionary<string, object> { ["DeliveryId"] = drop.Id });
    }

    /// <summary>
    /// Opens the day's loaded shops that have a saved location on the map.
    /// Delivered drops count too, marked as done.
    /// </summary>
    [RelayCommand]
    private async Task OpenMapAsync()
    {
        // Reads _loaded rather than Drops, so an active search does not hide stops from the map.
        List<DeliveryListItem> withCoords = _loaded.Where(DeliveryMapping.HasLocation).ToList();
        if (withCoords.Count == 0)
        {
            StatusMessage = _loaded.Count == 0
                ? "No drops on this day to map."
                : "None of this day's shops has a saved location, so there is nothing to map.";
            return;
        }

        // Subtitle joins the non-blank address and bill label with " · ". Note shows the amount
        // with thousands separators for open drops, for example 1500 as "1,500 to collect", and
        // the status label otherwise.
        List<MapStop> stops = withCoords.Select(d => new MapStop
        {
            Id = d.Id,
            Name = d.ShopName,
            Subtitle = string.Join(" · ", new[] { d.ShopAddress, d.BillLabel }.Where(s => !string.IsNullOrWhiteSpace(s))),
            Note = d.IsOpen ? $"{d.AmountDue:N0} to collect" : d.StatusLabel,
            Latitude = d.ShopLatitude!.Value,
            Longitude = d.ShopLongitude!.Value,
            Done = !d.IsOpen
        }).ToList();

        // Unlocated is the count left off the map: for example, 5 loaded drops with 3 located
        // gives 2.
        await Shell.Current.GoToAsync("fieldmap", new Dictionary<string, object>
        {
            ["Mode"] = "deliveries",
            ["Title"] = "Round — " + DayLabel,
            ["Stops"] = stops,
            ["Unlocated"] = _loaded.Count - withCoords.Count
        });
    }

    [RelayCommand]
    private void CallShop(DeliveryListItem? drop)
    {
        // Drops without a phone number are ignored, and a failure to open the dialler is
        // swallowed.
        if (drop?.ShopPhone is null) return;
        try { PhoneDialer.Default.Open(drop.ShopPhone); }
        catch { /* no dialler */ }
    }

    [RelayCommand]
    private async Task NavigateAsync(DeliveryListItem? drop)
    {
        // Both coordinates are needed, and any failure to launch the map is swallowed.
        if (drop?.ShopLatitude == null || drop?.ShopLongitude == null) return;

        try
        {
            await Map.Default.OpenAsync(drop.ShopLatitude.Value, drop.ShopLongitude.Value,
                new MapLaunchOptions { Name = drop.ShopName, NavigationMode = NavigationMode.Driving });
        }
        catch
        {
        }
    }
}
