using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Shops — register, approve, reject or delist a shop without leaving Admin.
/// </summary>
public partial class AdminShopsViewModel(IApiService api, SalesPortal.MAUI.Field.IReferenceData reference) : ObservableObject
{
    private readonly IApiService _api = api;

    // SHARED, never the page's own copy.
    private readonly Field.IReferenceData _reference = reference;

    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private bool isRefreshing;
    [ObservableProperty] private string message;
    [ObservableProperty] private string search;
    [ObservableProperty] private int pendingCount;
    [ObservableProperty] private int selectedFilterIndex;
    [ObservableProperty] private int selectedSortIndex;
    [ObservableProperty] private bool showClosed;

    /// <summary>
    /// Everything the server returned for the current filter and search. The sort runs
    /// over this without another round trip.
    /// </summary>
    private readonly List<AdminShopRow> _all = new();

    public List<string> StatusFilters { get; } = new() { "All", "Pending", "Approved", "Rejected", "Cancelled" };

    public IReadOnlyList<string> SortOptions { get; } = new[]
    {
        "Name (A-Z)",
        "Most outstanding",
        "Newest first",
        "Waiting first",
        "Name (Z-A)",
    };

    public ObservableCollection<AdminShopRow> Shops { get; } = new();

    // Every load for this page funnels through here, so two overlapping loads cannot
    // clobber each other's IsBusy flag.
    private readonly SemaphoreSlim _gate = new(1, 1);

    partial void OnSearchChanged(string value)
    {
        OnPropertyChanged(nameof(HasSearch));
        _ = SearchAfterPauseAsync();
    }

    partial void OnSelectedFilterIndexChanged(int value)
    {
        _ = LoadAsync();
    }

    partial void OnSelectedSortIndexChanged(int value)
    {
        ApplySort();
    }

    partial void OnShowClosedChanged(bool value)
    {
        _ = LoadAsync();
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            // The status filter, the search term and includeClosed are all applied server-side.
            var path = "field/admin/shops";
            var query = new List<string>();
            if (SelectedFilterIndex > 0) query.Add($"status={SelectedFilterIndex - 1}");
            var term = EffectiveSearch;
            _appliedSearch = term;
            if (term is not null) query.Add($"search={Uri.EscapeDataString(term)}");
            if (ShowClosed) query.Add("includeClosed=true");
            path = query.Count is 0 ? path : $"{path}?{string.Join("&", query)}";

            var rows = await _api.GetAsync<List<AdminShopDto>>(path)
                       ?? new();

            var items = rows.Select(r => new AdminShopRow
            {
                Id = r.Id,
                ShopName = r.ShopName,
                OwnerName = r.OwnerName,
                Phone = r.Phone,
                Category = r.Category,
                City = r.City,
                Address = r.Address,
                GstNumber = r.GstNumber,
                Latitude = r.Latitude,
                Longitude = r.Longitude,
                IsVerified = r.IsVerified,
                ApprovalStatus = r.ApprovalStatus,
                ApprovalNote = r.ApprovalNote,
                CancellationNote = r.CancellationNote,
                ApprovalByName = r.ApprovalByName,
                ResubmitCount = r.ResubmitCount,
                RegisteredByName = r.RegisteredByName,
                Outstanding = r.Outstanding,
                CreditLimit = r.CreditLimit,
                CreatedAt = r.CreatedAt,
                ClosedAt = r.ClosedAt,
                ClosureReason = r.ClosureReason,
                ClosedByName = r.ClosedByName,
                RouteNames = r.RouteNames ?? Array.Empty<string>(),
            }).ToList();

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                _all.Clear();
                _all.AddRange(items);
                ApplySort();

                PendingCount = items.Count(i => i.IsPending);

                Message = items.Count == 0 ? "No shops match this filter." : null;
            });
        }
        catch (Exception ex)
        {
            Message = $"Could not load shops: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
            _gate.Release();
        }
    }

    /// <summary>
    /// The collection is REBUILT on every sort change.
    ///
    /// An ObservableCollection has no Sort, so this re-adds the rows the current filter
    /// already returned, with no round trip.
    /// </summary>
    private void ApplySort()
    {
        IEnumerable<AdminShopRow> ordered = SelectedSortIndex switch
        {
            // Most outstanding first.
            1 => _all.OrderByDescending(s => s.Outstanding).ThenBy(s => s.ShopName, StringComparer.CurrentCultureIgnoreCase),

            // Newest first.
            2 => _all.OrderByDescending(s => s.CreatedAt).ThenBy(s => s.ShopName, StringComparer.CurrentCultureIgnoreCase),

            // What is waiting for the admin first, newest of those first.
            3 => _all.OrderByDescending(s => s.IsPending).ThenByDescending(s => s.CreatedAt)
                     .ThenBy(s => s.ShopName, StringComparer.CurrentCultureIgnoreCase),

            4 => _all.OrderByDescending(s => s.ShopName, StringComparer.CurrentCultureIgnoreCase),

            _ => _all.OrderBy(s => s.ShopName, StringComparer.CurrentCultureIgnoreCase),
        };

        var sorted = ordered.ToList();
        Shops.Clear();
        foreach (var shop in sorted)
            Shops.Add(shop);
    }

    /// <summary>Runs the server-side search.</summary>
    [RelayCommand]
    private async Task SearchAsync()
    {
        await LoadAsync();
    }

    /// <summary>Empties the search box and reloads.</summary>
    [RelayCommand]
    private async Task ClearSearchAsync()
    {
        Search = null;
        await LoadAsync();
    }

    /// <summary>True while the search box holds any text.</summary>
    public bool HasSearch => !string.IsNullOrWhiteSpace(Search);

    /// <summary>How long to wait, after the last keystroke, before the SERVER is asked.</summary>
    private const int SearchPauseMs = 350;

    /// <summary>Shorter search terms are not sent to the server.</summary>
    private const int MinSearchLength = 3;

    /// <summary>The term the last load sent to the server, or null when none was sent.</summary>
    private string _appliedSearch;

    /// <summary>The trimmed search term, or null while it is shorter than <see cref="MinSearchLength"/>.</summary>
    private string EffectiveSearch
    {
        get
        {
            var value = Search?.Trim();
            return value is { Length: >= MinSearchLength } ? value : null;
        }
    }

    /// <summary>
    /// Increments on EVERY keystroke; reload only runs if it is still current once
    /// <see cref="SearchPauseMs"/> has passed — so a burst of keystrokes is one
    /// LoadAsync, not one per keystroke, and LoadAsync reads the FINAL Search text
    /// itself rather than whatever it captured.
    /// </summary>
    private int _searchVersion;

    private async Task SearchAfterPauseAsync()
    {
        var version = Interlocked.Increment(ref _searchVersion);

        var next = EffectiveSearch;
        if (next is null && _appliedSearch is null) return; // a 1-2 letter term never needs the server
        if (string.Equals(next, _appliedSearch, StringComparison.OrdinalIgnoreCase)) return;

        await Task.Delay(SearchPauseMs);
        if (version != _searchVersion) return; // a newer keystroke has already queued its own reload

        await LoadAsync();
    }

    [RelayCommand]
    private async Task ApproveAsync(AdminShopRow row)
    {
        if (row == null || Shell.Current == null) return;
        var confirm = await Shell.Current.DisplayAlert(
            "Approve shop", $"Approve {row.ShopName}?", "Approve", "Cancel");
        if (!confirm) return;

        await PostDecisionAsync($"field/admin/shops/{row.Id}/approve",
            new ApprovalDto<string>(null), $"{row.ShopName} approved.");
    }

    [RelayCommand]
    private async Task RejectAsync(AdminShopRow row)
    {
        if (row == null || Shell.Current == null) return;
        var reason = await Shell.Current.DisplayPromptAsync(
            "Send back",
            $"What does {row.ShopName} need before it can be approved?",
            "Send back", "Cancel",
            placeholder: "Reason — the salesperson sees this");
        if (string.IsNullOrWhiteSpace(reason)) return;

        await PostDecisionAsync($"field/admin/shops/{row.Id}/reject",
            new ApprovalDto<string>(reason), $"{row.ShopName} sent back to {row.RegisteredByName ?? "the registering user"}.");
    }

    /// <summary>
    /// Withdraws a registration so the shop is hidden from order taking.
    /// </summary>
    [RelayCommand]
    private async Task CancelRegistrationAsync(AdminShopRow row)
    {
        if (row == null || Shell.Current == null) return;
        var reason = await Shell.Current.DisplayPromptAsync(
            "Withdraw registration", $"{row.ShopName} will be hidden from order taking. Why is it being withdrawn?",
            placeholder: "Reason", accept: "Withdraw", cancel: "Keep");
        if (string.IsNullOrWhiteSpace(reason)) return;

        await PostDecisionAsync($"field/shops/{row.Id}/cancel", new CancelRegistrationDto(reason),
            $"{row.ShopName} withdrawn — it can no longer be ordered from.");
    }

    private async Task PostDecisionAsync(string endpoint, object body, string success)
    {
        IsBusy = true;
        try
        {
            await _api.PostAsync<object>(endpoint, body);
            await LoadAsync();
            Message = success;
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

    /// <summary>
    /// The same editor as Edit, on the same route, just with nothing filled in.
    /// </summary>
    [RelayCommand]
    private async Task AddShopAsync()
    {
        if (Shell.Current == null) return;
        await Shell.Current.GoToAsync("adminshopedit");
    }

    /// <summary>
    /// The explicit pencil — reachable straight from the list, with no
    /// approve/reject/cancel decision to take first.
    /// </summary>
    [RelayCommand]
    private async Task EditShopAsync(AdminShopRow row)
    {
        if (row == null || Shell.Current == null) return;
        await Shell.Current.GoToAsync($"adminshopedit?shopId={row.Id}");
    }

    /// <summary>
    /// READ-ONLY view of the shop.
    /// </summary>
    [RelayCommand]
    private static async Task ViewShopAsync(AdminShopRow row)
    {
        if (row == null || Shell.Current == null) return;
        await Shell.Current.GoToAsync($"shopdetail?shopId={row.Id}");
    }

    /// <summary>
    /// The shop's saved location, in the phone's maps app.
    /// </summary>
    [RelayCommand]
    private static async Task ShowOnMapAsync(AdminShopRow row)
    {
        if (row?.Latitude is not { } lat || row.Longitude is not { } lng) return;
        try { await Map.Default.OpenAsync(lat, lng, new MapLaunchOptions { Name = row.ShopName }); }
        catch { /* no maps app */ }
    }

    /// <summary>
    /// The shop's order history.
    /// </summary>
    [RelayCommand]
    private async Task ViewOrdersAsync(AdminShopRow row)
    {
        if (row == null || Shell.Current == null) return;
        await Shell.Current.GoToAsync($"shoporders?shopId={row.Id}");
    }

    /// <summary>
    /// Opens a sales order for this shop. Blocked for a withdrawn registration.
    /// </summary>
    [RelayCommand]
    private async Task TakeOrderAsync(AdminShopRow row)
    {
        if (row == null || Shell.Current == null) return;

        if (row.ApprovalStatus == ShopApprovalStatus.Cancelled)
        {
            Message = $"{row.ShopName} was withdrawn, so it cannot be ordered from.";
            return;
        }

        // Fresh reference data before taking an order.
        IsBusy = true;
        try
        {
            Message = "Fetching the catalogue…";
            await _reference.GetAsync(SalesPortal.MAUI.Field.IReferenceData.Fresh);
            Message = null;
        }
        catch (Field.FieldOfflineException ex)
        {
            Message = ex.Message;
            return;
        }
        catch (Exception ex)
        {
            Message = $"Could not fetch the catalogue: {ex.Message}";
            return;
        }
        finally
        {
            IsBusy = false;
        }

        var shop = new RouteShopItem
        {
            ShopId = row.Id,
            ShopName = row.ShopName,
            OwnerName = row.OwnerName,
            Phone = row.Phone,
            Category = row.Category,
            Address = row.Address,
            GstNumber = row.GstNumber,
            Latitude = row.Latitude,
            Longitude = row.Longitude,
            Outstanding = row.Outstanding,
            CreditLimit = row.CreditLimit,
        };

        await Shell.Current.GoToAsync("fieldorder", new Dictionary<string, object>
        {
            ["Shop"] = shop,
            ["RouteId"] = 0,
        });
    }

    /// <summary>
    /// Closes a shop: it comes off every beat and can no longer be ordered for.
    ///
    /// The OUTSTANDING BALANCE IS CONFIRMED, NOT BLOCKED — it stays on the books.
    /// </summary>
    [RelayCommand]
    private async Task CloseShopAsync(AdminShopRow shop)
    {
        if (shop == null || !shop.CanClose || Shell.Current == null) return;

        var owed = shop.Outstanding > 0
            ? $"\n\nIt owes ₹{shop.Outstanding:N0}. That balance stays on the books and can still be " +
              "collected or written off."
            : "";

        var confirm = await Shell.Current.DisplayAlert(
            $"Close {shop.ShopName}?",
            "It will come off every beat it is on and no salesperson will be able to order for it again. " +
            "Its past orders, its statement and its reports stay exactly as they are, and this can be undone." + owed,
            "Close it", "Keep it open");
        if (!confirm) return;

        var reason = await Shell.Current.DisplayPromptAsync(
            "Why is it closing?",
            "A year from now this is the only record of what happened to this shop.",
            "Close permanently", "Cancel", placeholder: "Shut down / owner moved away / premises sold",
            maxLength: 500);

        if (reason is null) return;                 // cancelled
        if (string.IsNullOrWhiteSpace(reason))
        {
            Message = $"{shop.ShopName} was not closed — a reason is needed.";
            return;
        }

        IsBusy = true;
        try
        {
            var result = await _api.PostAsync<CloseShopResultDto>(
                $"field/admin/shops/{shop.Id}/close", new ReasonDto(reason.Trim()));

            // The shop is no longer sellable, so the shared reference data is stale.
            _reference.Invalidate();

            await LoadAsync();

            Message = result?.Message ?? $"{shop.ShopName} is closed.";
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

    /// <summary>
    /// Makes a closed shop sellable again. It does not go back on any beat.
    /// </summary>
    [RelayCommand]
    private async Task ReopenShopAsync(AdminShopRow shop)
    {
        if (shop == null || !shop.IsClosed || Shell.Current == null) return;

        var reason = await Shell.Current.DisplayPromptAsync(
            $"Reopen {shop.ShopName}?",
            "It becomes sellable again. It will NOT go back on any beat — add it to one from Beats if it should be.",
            "Reopen", "Leave it closed", placeholder: $"Reopened under new management (optional)",
            maxLength: 300);

        if (reason is null) return;       // cancelled

        IsBusy = true;
        try
        {
            var result = await _api.PostAsync<CloseShopResultDto>(
                $"field/admin/shops/{shop.Id}/reopen", new ReasonDto(reason));

            // The shop is sellable again, so the shared reference data is stale.
            _reference.Invalidate();

            await LoadAsync();

            Message = result?.Message ?? $"{shop.ShopName} is open again.";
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

    // Response shape for POST /field/admin/shops/{id}/close and /reopen.
    private record CloseShopResultDto(bool Success, string Message,
                                      int RoutesRemovedFrom, decimal OutstandingAtClosure);
}
