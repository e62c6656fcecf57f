/*
 * Loads one beat and the tenant's shops from the API, keeps the beat's shops in call order
 * alongside a searchable list of shops not yet on it, and writes the order back. LoadAsync fetches
 * the beat first, then the shop list, and rebuilds both collections. The add, remove and move
 * commands change OnBeat and set HasUnsavedChanges. SaveAsync sends shop ids in OnBeat order and
 * clears the flag, and CloseAsync checks the flag before leaving.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>Edits one beat's shop list.</summary>
[QueryProperty(nameof(RouteId), "routeId")]
public partial class AdminRouteShopsViewModel : ObservableObject
{
    readonly IApiService _api;

    public AdminRouteShopsViewModel(IApiService api)
    {
        _api = api;
        RouteName = "Beat";
        OnBeat = [];
        Available = [];
        _allShops = [];
    }

    [ObservableProperty] int _routeId;
    [ObservableProperty] bool _isBusy;
    [ObservableProperty] bool _isRefreshing;
    [ObservableProperty] string? _message;
    [ObservableProperty] string _routeName;
    [ObservableProperty] bool _hasUnsavedChanges;
    [ObservableProperty] string? _search;

    /// <summary>The beat, in call order.</summary>
    public ObservableCollection<BeatShop> OnBeat { get; }
    /// <summary>Tenant shops not already on the beat, filtered by search.</summary>
    public ObservableCollection<BeatShop> Available { get; }

    /// <summary>
    /// Shops that are not rejected, sorted by name and rebuilt on each load; ApplyFilter draws
    /// Available from this list.
    /// </summary>
    List<BeatShop> _allShops;

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            // If the beat can't be loaded, the method returns before fetching shops, leaving both
            // lists as they were; finally still clears the busy flags.
            var route = await _api.GetAsync<AdminRoutesViewModel.RouteDto>($"field/admin/routes/{RouteId}");
            if (route is null) { Message = "That beat could not be loaded."; return; }
            RouteName = route.Name;

            var shops = await _api.GetAsync<List<AdminShopDto>>("field/admin/shops") ?? [];
            // A shop with no address shows its city instead.
            _allShops = shops
                .Where(s => s.ApprovalStatus != Core.Enums.ShopApprovalStatus.Rejected)
                .OrderBy(s => s.ShopName)
                .Select(s => new BeatShop(s.Id, s.ShopName, s.Address ?? s.City))
                .ToList();

            // The collections are changed on the main thread because they are bound to the UI.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                OnBeat.Clear();
                // A beat with null Shops loads as empty, and the rest are placed by SortOrder.
                foreach (var s in (route.Shops ?? []).OrderBy(x => x.SortOrder))
                    OnBeat.Add(new BeatShop(s.ShopId, s.ShopName, s.Address));
                // The beat is filled before ApplyFilter runs, so its shops are kept out of
                // Available.
                Renumber(); ApplyFilter();
                HasUnsavedChanges = false; Message = null;
            });
        }
        catch (Exception ex) { Message = "Could not load the beat: " + ex.Message; }
        finally { IsBusy = false; IsRefreshing = false; }
    }

    [RelayCommand]
    void AddShop(BeatShop shop)
    {
        // A shop already on the beat is ignored, and a copy is added, so Renumber sets Position on
        // the copy and not on the Available item.
        if (shop is null || OnBeat.Any(s => s.ShopId == shop.ShopId)) return;
        OnBeat.Add(new BeatShop(shop.ShopId, shop.ShopName, shop.Address));
        Renumber(); ApplyFilter(); HasUnsavedChanges = true;
    }

    [RelayCommand]
    void RemoveShop(BeatShop shop)
    {
        if (shop is null) return;
        var existing = OnBeat.FirstOrDefault(s => s.ShopId == shop.ShopId);
        if (existing is null) return;
        OnBeat.Remove(existing);
        Renumber(); ApplyFilter(); HasUnsavedChanges = true;
    }

    [RelayCommand] void MoveUp(BeatShop shop) => Move(shop, -1);
    [RelayCommand] void MoveDown(BeatShop shop) => Move(shop, 1);

    void Move(BeatShop shop, int delta)
    {
        if (shop is null) return;
        // IndexOf matches by reference, so a shop not in OnBeat gives -1 and nothing moves. At
        // index 0, MoveUp gives to = -1, and on the last item MoveDown gives to = Count; both are
        // rejected.
        var from = OnBeat.IndexOf(shop);
        var to = from + delta;
        if (from < 0 || to < 0 || to >= OnBeat.Count) return;
        OnBeat.Move(from, to);
        Renumber(); HasUnsavedChanges = true;
    }

    [RelayCommand]
    async Task SaveAsync()
    {
        IsBusy = true;
        try
        {
            // The list order sent here is the call order, and the response is not used.
            await _api.PutAsync<object>($"field/admin/routes/{RouteId}/shops",
                new { ShopIds = OnBeat.Select(s => s.ShopId).ToList() });
            HasUnsavedChanges = false;
            Message = OnBeat.Count == 0
                ? "Beat saved with no shops — nobody will be sent anywhere."
                : $"Beat saved — {OnBeat.Count} shops in call order.";
        }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    async Task CloseAsync()
    {
        if (Shell.Current is null) return;
        // The prompt appears only when there are edits; choosing Stay keeps the page open.
        if (HasUnsavedChanges &&
            !await Shell.Current.DisplayAlert("Discard changes?",
                "The beat has been changed but not saved.", "Discard", "Stay"))
            return;
        await Shell.Current.GoToAsync("..");
    }

    void Renumber()
    {
        // Positions are one-based, so three shops get 1, 2 and 3.
        for (var i = 0; i < OnBeat.Count; i++)
            OnBeat[i].Position = i + 1;
    }

    void ApplyFilter()
    {
        var onBeat = OnBeat.Select(s => s.ShopId).ToHashSet();
        // A null, empty or blank search applies no text filter.
        var term = Search?.Trim();
        var available = _allShops
            .Where(s => !onBeat.Contains(s.ShopId))
            .Where(s => string.IsNullOrEmpty(term)
                || s.ShopName.Contains(term, StringComparison.OrdinalIgnoreCase)
                || (s.Address?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false))
            .Take(50)
            .ToList();

        Available.Clear();
        foreach (var s in available) Available.Add(s);
    }

    /// <summary>
    /// This runs on every change to Search, so the list updates as the user types.
    /// </summary>
    partial void OnSearchChanged(string? value) => ApplyFilter();
}
