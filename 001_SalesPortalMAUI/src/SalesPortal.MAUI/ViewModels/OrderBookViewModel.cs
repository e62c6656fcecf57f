/*
 * Loads the order book from the field orders endpoint and exposes it as bindable rows, totals and
 * picker options for a MAUI page. Every load, whether from a filter change, a picker change, the
 * day stepper or a command, goes through LoadAsync, which checks the user's role, fetches the
 * staff and route options once, builds a query string from the current filter state and then
 * replaces the Orders collection on the main thread. A one-slot semaphore lets only one load run
 * at a time, so a later load waits for the earlier one to finish.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// The order book - the management view over every order - backed by
/// `GET api/field/orders`.
///
/// The server does the heavy lifting: a single day by default, the status
/// tabs, search, and the person / route narrowing. Its truncation flag is
/// surfaced here rather than trusted blindly, because the number is
/// load-bearing for management.
///
/// The filter options need GET api/field/admin/staff and
/// GET api/field/admin/routes, i.e. Admin / Chief Admin / Manager. The server
/// gates those; the gate here only decides whether to ask.
///
/// IApiService and IAuthStateService only, and SemaphoreSlim(1,1) so rapid
/// taps cannot race a second load into the collections.
/// </summary>
public partial class OrderBookViewModel : ObservableObject
{
    /// <summary>
    /// Used for the orders, staff and route requests; the auth service only supplies the current
    /// user's role.
    /// </summary>
    private readonly IApiService _api;
    private readonly IAuthStateService _auth;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private string _heading;
    /// <summary>
    /// Index into Filters; 0 means a single day, 1 to 5 add a status filter, and 6 ("All orders")
    /// adds no filter at all.
    /// </summary>
    [ObservableProperty] private int _selectedFilterIndex;
    /// <summary>
    /// Sent as both the from and the to date, but only while SelectedFilterIndex is 0.
    /// </summary>
    [ObservableProperty] private DateTime _day;
    [ObservableProperty] private string _dayLabel;
    [ObservableProperty] private string? _searchText;
    /// <summary>
    /// The server's total count, which can be larger than Orders when the result was truncated.
    /// </summary>
    [ObservableProperty] private int _count;
    [ObservableProperty] private decimal _totalValue;
    [ObservableProperty] private decimal _pendingValue;
    [ObservableProperty] private string? _truncatedNote;
    [ObservableProperty] private bool _canFilterByPerson;
    /// <summary>
    /// Index into People; 0 is the "Everyone" entry, whose Id is null, so it adds no placedBy
    /// narrowing.
    /// </summary>
    [ObservableProperty] private int _selectedPersonIndex;
    [ObservableProperty] private int _selectedRouteIndex;

    public OrderBookViewModel(IApiService api, IAuthStateService auth)
    {
        _api = api;
        _auth = auth;
        _heading = "Orders";
        _day = Ist.Today;
        _dayLabel = "";
        Filters = new List<string>
        {
            "Today", "Waiting for dispatch", "Dispatched", "Delivered",
            "Not delivered", "Cancelled", "All orders"
        };
    }

    /// <summary>
    /// Order must match the switch in LoadAsync, which maps each position to its query value.
    /// </summary>
    public List<string> Filters { get; }
    public ObservableCollection<OrderBookRow> Orders { get; } = new();
    public ObservableCollection<OrderBookOption> People { get; } = new();
    public ObservableCollection<OrderBookOption> Routes { get; } = new();

    // ---- filter state ------------------------------------------------------

    private int? SelectedPersonId =>
        SelectedPersonIndex >= 0 && SelectedPersonIndex < People.Count
            ? People[SelectedPersonIndex].Id : null;

    /// <summary>
    /// Yields null for an index outside the list (such as -1 when the picker has no selection) and
    /// for the "Every area" entry, so neither adds a routeId to the query.
    /// </summary>
    private int? SelectedRouteId =>
        SelectedRouteIndex >= 0 && SelectedRouteIndex < Routes.Count
            ? Routes[SelectedRouteIndex].Id : null;

    /// The day stepper only narrows to a single day (server uses from=to).
    public bool ShowDayStepper => SelectedFilterIndex == 0;

    public bool HasTruncatedNote => !string.IsNullOrWhiteSpace(TruncatedNote);

    /// What the person/route pickers narrow. Null when neither is set, so the
    /// note only appears when there is something worth telling them.
    public string? ActiveFilterNote
    {
        // With both pickers set this gives "Filtered to {person label} · {route label}"; with only
        // one set, only that label appears.
        get
        {
            var parts = new List<string>();
            if (SelectedPersonId != null) parts.Add(People[SelectedPersonIndex].Label);
            if (SelectedRouteId != null) parts.Add(Routes[SelectedRouteIndex].Label);
            return parts.Count == 0 ? null : "Filtered to " + string.Join(" · ", parts);
        }
    }

    public bool HasActiveFilterNote => ActiveFilterNote != null;

    /// <summary>
    /// The handlers below start a reload without awaiting it, so the returned task is dropped and
    /// the semaphore orders it after any load already running.
    /// </summary>
    partial void OnSelectedFilterIndexChanged(int value)
    {
        OnPropertyChanged(nameof(ShowDayStepper));
        LoadAsync();
    }

    partial void OnTruncatedNoteChanged(string? value)
    {
        OnPropertyChanged(nameof(HasTruncatedNote));
    }

    partial void OnSelectedPersonIndexChanged(int value)
    {
        LoadAsync();
    }

    partial void OnSelectedRouteIndexChanged(int value)
    {
        LoadAsync();
    }

    // ---- loading -----------------------------------------------------------

    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// The staff and route lists are fetched only for roles that see all orders, and only once:
    /// after a successful fill People is never empty. If a fetch throws, People stays empty and the
    /// next load tries again.
    /// </summary>
    private async Task LoadFilterOptionsAsync(bool seesAll)
    {
        if (!seesAll || People.Count > 0) return;
        try
        {
            var staff = await _api.GetAsync<List<FieldStaffOption>>("field/admin/staff") ?? [];
            var routes = await _api.GetAsync<List<RouteOption>>("field/admin/routes") ?? [];
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                People.Clear();
                People.Add(new OrderBookOption(null, "Everyone"));
                foreach (var s in staff.Where(s => s.IsActive).OrderBy(s => s.FullName))
                    People.Add(new OrderBookOption(s.UserId, s.FullName));
                Routes.Clear();
                Routes.Add(new OrderBookOption(null, "Every area"));
                foreach (var r in routes.OrderBy(r => r.Name))
                    Routes.Add(new OrderBookOption(r.Id, r.Name));
                // Both indexes start at 0, so these assignments usually raise no change event and
                // so start no further reload.
                SelectedPersonIndex = 0;
                SelectedRouteIndex = 0;
            });
        }
        catch { /* options are narrowing aids, not required */ }
    }

    [RelayCommand]
    private void PreviousDay()
    {
        // Moving the day also switches to the single-day filter. If the filter index was not
        // already 0, its change handler queues one load and this call queues another.
        Day = Day.AddDays(-1);
        SelectedFilterIndex = 0;
        LoadAsync();
    }

    [RelayCommand]
    private void NextDay()
    {
        Day = Day.AddDays(1);
        SelectedFilterIndex = 0;
        LoadAsync();
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        // Held until the finally block releases it, so IsBusy and the collections are never
        // touched by two loads at once.
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            var user = await _auth.GetCurrentUserAsync();
            // A missing user or any other role counts as not seeing all, which hides the person
            // and route pickers and skips the option fetch.
            bool seesAll = user?.Role is UserRole.Admin or UserRole.ChiefAdmin or UserRole.Manager;
            await MainThread.InvokeOnMainThreadAsync(() => CanFilterByPerson = seesAll);
            await LoadFilterOptionsAsync(seesAll);

            var query = new List<string>();
            switch (SelectedFilterIndex)
            {
                case 0:
                    query.Add($"from={Day:yyyy-MM-dd}");
                    query.Add($"to={Day:yyyy-MM-dd}");
                    break;
                case 1: query.Add("filter=WaitingForDispatch"); break;
                case 2: query.Add("filter=Dispatched"); break;
                case 3: query.Add("filter=Delivered"); break;
                case 4: query.Add("filter=NotDelivered"); break;
                case 5: query.Add("filter=Cancelled"); break;
            }
            // Escaping keeps characters such as '&' or '=' in the search text from breaking the
            // query string; for example "a&b" is sent as "a%26b".
            if (!string.IsNullOrWhiteSpace(SearchText))
                query.Add("search=" + Uri.EscapeDataString(SearchText.Trim()));
            if (SelectedPersonId is int pId) query.Add($"placedBy={pId}");
            if (SelectedRouteId is int rId) query.Add($"routeId={rId}");

            // With no parts the bare path is used. Filter 0 on a chosen day with a person selected
            // gives field/orders?from=…&to=…&placedBy=7.
            var path = "field/orders" + (query.Count > 0 ? "?" + string.Join("&", query) : "");
            var book = await _api.GetAsync<OrderBookDto>(path);
            // A null response or a null orders list gives an empty list, which clears the page
            // instead of failing.
            var items = (book?.Orders ?? [])
                .Select(o => new OrderBookRow
                {
                    Id = o.Id,
                    ShopId = o.ShopId,
                    ShopName = o.ShopName,
                    ShopAddress = o.ShopAddress,
                    OrderNumber = o.OrderNumber,
                    BillNumber = o.BillNumber,
                    Status = o.Status,
                    PlacedAt = o.PlacedAt,
                    DeliveryDate = o.DeliveryDate,
                    PlacedByName = o.PlacedByName,
                    SubTotal = o.SubTotal,
                    DiscountAmount = o.DiscountAmount,
                    GstAmount = o.GstAmount,
                    TotalAmount = o.TotalAmount,
                    ItemCount = o.ItemCount,
                    Notes = o.Notes,
                    ScheduledDate = o.ScheduledDate,
                    DeliveryStatus = o.DeliveryStatus,
                    DeliveryPersonName = o.DeliveryPersonName,
                })
                .ToList();

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Heading = seesAll ? "All orders" : "My orders";
                // The current day reads as "Today · dd MMM"; any other day shows its weekday name
                // first, such as "Monday, dd MMM".
                DayLabel = Day.Date == Ist.Today
                    ? $"Today · {Day:dd MMM}"
                    : Day.ToString("dddd, dd MMM");
                Orders.Clear();
                foreach (var o in items) Orders.Add(o);
                Count = book?.Count ?? 0;
                TotalValue = book?.TotalValue ?? 0;
                PendingValue = book?.PendingValue ?? 0;
                // For example, 200 rows returned with a server count of 350 reads "Showing the
                // newest 200 of 350. Narrow it with a search."
                TruncatedNote = (book?.Truncated ?? false)
                    ? $"Showing the newest {items.Count} of {Count}. Narrow it with a search."
                    : null;
                // ActiveFilterNote is computed and has no backing field, so it is raised here
                // after the pickers may have changed.
                OnPropertyChanged(nameof(ActiveFilterNote));
                OnPropertyChanged(nameof(HasActiveFilterNote));
                Message = null;
            });
        }
        catch (Exception ex)
        {
            // The previous rows and totals stay in place; only the message changes.
            Message = "Could not load orders: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            // Cleared on success and on failure alike, so a pull-to-refresh spinner always stops.
            IsRefreshing = false;
            _gate.Release();
        }
    }

    [RelayCommand]
    private async Task SearchAsync()
    {
        await LoadAsync();
    }

    /// Open one order.
    [RelayCommand]
    private async Task OpenOrderAsync(OrderBookRow? row)
    {
        // A row without a shop is still opened, with shopId sent as 0.
        if (row == null || Shell.Current == null) return;
        await Shell.Current.GoToAsync(
            $"shoporderdetail?orderId={row.Id}&shopId={row.ShopId ?? 0}");
    }

    [RelayCommand]
    private async Task OpenShopAsync(OrderBookRow? row)
    {
        // Does nothing when the row has no shop or a non-positive shop id.
        if (row?.ShopId is not int shopId || shopId <= 0 || Shell.Current == null) return;
        await Shell.Current.GoToAsync($"shoporders?shopId={shopId}");
    }

    /// Wire shape of `GET api/field/orders`: `{ orders, count, totalValue,
    /// pendingValue, truncated }`.
    public record OrderBookItemDto(
        int Id, int? ShopId, string? ShopName, string? ShopAddress,
        string? OrderNumber, string? BillNumber, FieldOrderStatus Status,
        DateTime PlacedAt, DateTime? DeliveryDate, string? PlacedByName,
        decimal SubTotal, decimal DiscountAmount, decimal GstAmount, decimal TotalAmount,
        int ItemCount, string? Notes, DateTime? ScheduledDate,
        DeliveryStatus? DeliveryStatus, string? DeliveryPersonName);

    /// <summary>
    /// Count, TotalValue and PendingValue describe the whole match on the server, while Orders may
    /// hold only its newest part when Truncated is true.
    /// </summary>
    public record OrderBookDto(
        IReadOnlyList<OrderBookItemDto> Orders, int Count,
        decimal TotalValue, decimal PendingValue, bool Truncated);

    /// One of the field staff, for the narrowing picker.
    public record FieldStaffOption(int UserId, string FullName, bool IsActive);

    /// <summary>
    /// Sorted by Name and listed after an "Every area" entry in the route picker.
    /// </summary>
    public record RouteOption(int Id, string Name);
}
