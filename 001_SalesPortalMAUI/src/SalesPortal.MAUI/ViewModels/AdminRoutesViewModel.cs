using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Services;
using System.Collections.ObjectModel;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Admin: the company's beats, and entry into editing each one.
///
/// A beat is a named, ordered list of shops a rep works on one day. The map draws that order
/// as a tour, so admin can see a beat before anyone works it.
/// </summary>
public partial class AdminRoutesViewModel : ObservableObject
{
    private readonly IApiService _api;
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <param name="Days">Weekdays the beat runs on.</param>
    /// <param name="Shops">
    /// The beat's shops. Carries coordinates so this can map the beat
    /// without a second request per beat.
    /// </param>
    public record RouteDto(
        int Id, string Name, string? Code,
        int? AssignedUserId, string? AssignedUserName,
        bool IsActive, IReadOnlyList<int> Days,
        IReadOnlyList<RouteShopDto> Shops);

    public record RouteShopDto(
        int Id, int ShopId, string ShopName, string? Address,
        int SortOrder, double? Latitude, double? Longitude);

    /// <summary>A field user a route can be assigned to.</summary>
    public record FieldStaffDto(int UserId, string FullName, UserRole Role, bool IsActive);

    public AdminRoutesViewModel(IApiService api)
    {
        _api = api;
        Routes = new ObservableCollection<RouteRow>();
    }

    public ObservableCollection<RouteRow> Routes { get; }

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    private string? _message;

    [RelayCommand]
    public async Task LoadAsync()
    {
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            var list = await _api.GetAsync<List<RouteDto>>("field/admin/routes") ?? [];

            // Built off the UI thread.
            var items = list.Select(r => new RouteRow
            {
                Id = r.Id,
                Name = r.Name,
                Code = r.Code,
                AssignedUserName = r.AssignedUserName,
                IsActive = r.IsActive,
                ShopCount = r.Shops?.Count ?? 0,
                Days = r.Days ?? Array.Empty<int>(),
                // Carried along so Map works without a second request per beat.
                Shops = r.Shops ?? Array.Empty<RouteShopDto>()
            }).ToList();

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Routes.Clear();
                foreach (var r in items) Routes.Add(r);
                Message = items.Count == 0 ? "No beats yet. Add one, then put shops on it."
                                           : null;
            });
        }
        catch (Exception ex) { Message = "Could not load beats: " + ex.Message; }
        finally { IsBusy = false; IsRefreshing = false; _gate.Release(); }
    }

    /// <summary>
    /// Adds a beat.
    /// </summary>
    [RelayCommand]
    private async Task AddRouteAsync()
    {
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("adminrouteedit");
    }

    [RelayCommand]
    private async Task EditRouteAsync(RouteRow? row)
    {
        if (row is null || Shell.Current is null) return;
        await Shell.Current.GoToAsync($"adminrouteedit?routeId={row.Id}");
    }

    /// <summary>
    /// Opens a beat's shops for ordering.
    /// </summary>
    [RelayCommand]
    private async Task EditShopsAsync(RouteRow? row)
    {
        if (row is null || Shell.Current is null) return;
        await Shell.Current.GoToAsync($"adminrouteshops?routeId={row.Id}");
    }

    /// <summary>
    /// Draws a beat on the map, in the order the shops were put on it.
    /// </summary>
    [RelayCommand]
    private async Task MapRouteAsync(RouteRow? row)
    {
        if (row is null || Shell.Current is null) return;

        if (!row.CanMap)
        {
            Message = row.HasNoShops
                ? $"{row.Name} has no shops on it yet."
                : $"None of the shops on {row.Name} has a saved location, so there is nothing to map.";
            return;
        }

        // Running order, and only the ones that can be drawn — the count of the others travels too,
        // because the map would otherwise read a 40-shop beat with 6 located as a six-stop beat.
        var stops = row.Shops
            .Where(s => s.Latitude.HasValue && s.Longitude.HasValue)
            .OrderBy(s => s.SortOrder)
            .Select(s => new MapStop
            {
                Id = s.ShopId,
                Name = s.ShopName,
                Subtitle = s.Address,
                Latitude = s.Latitude!.Value,
                Longitude = s.Longitude!.Value
            })
            .ToList();

        await Shell.Current.GoToAsync("fieldmap", new Dictionary<string, object>
        {
            [nameof(FieldMapViewModel.Mode)]  = "beat",
            ["Title"]                         = row.Name,
            ["RouteId"]                       = row.Id,
            [nameof(FieldMapViewModel.Stops)] = stops,
            ["Unlocated"]                     = row.ShopCount - row.LocatedCount
        });
    }

    /// <summary>
    /// Deletes a beat and its shop order, after confirmation.
    /// </summary>
    [RelayCommand]
    private async Task DeleteRouteAsync(RouteRow? row)
    {
        if (row is null || Shell.Current is null) return;

        if (!await Shell.Current.DisplayAlert(
                $"Delete {row.Name}?",
                "The beat and its shop order are removed. To stop it temporarily, edit it and turn it off instead — that keeps the order.",
                "Delete", "Cancel"))
            return;

        IsBusy = true;
        try
        {
            if (await _api.DeleteAsync($"field/admin/routes/{row.Id}"))
            {
                await LoadAsync();
                Message = $"{row.Name} deleted.";
            }
            else Message = $"{row.Name} could not be deleted.";
        }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }
}
