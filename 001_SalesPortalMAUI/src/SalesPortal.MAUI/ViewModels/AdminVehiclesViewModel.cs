/*
 * Fetches vehicle records from the API, orders them with active vehicles first and then by
 * registration, maps them into VehicleRow display objects, and replaces the bound Vehicles
 * collection on the main thread. A one-slot semaphore makes overlapping loads run one after
 * another, so their clear-and-refill steps never interleave. The add and edit commands navigate to
 * the edit route, and edits pass the row's id.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

public class VehicleRow
{
    public int Id { get; init; }
    public string RegistrationNumber { get; init; } = "";
    public string? VehicleType { get; init; }
    public decimal? CapacityKg { get; init; }
    public int? AssignedUserId { get; init; }
    public string? AssignedUserName { get; init; }
    public bool IsActive { get; init; }

    /// <summary>
    /// Blank parts are dropped before joining; for example, type "Van", capacity 1200.50 and no
    /// driver give "Van · 1200.5 kg · No driver", because 0.## trims trailing zeros.
    /// </summary>
    public string Subtitle => string.Join(" · ", new[]
    {
        VehicleType,
        CapacityKg.HasValue ? $"{CapacityKg:0.##} kg" : null,
        AssignedUserName ?? "No driver"
    }.Where(s => !string.IsNullOrWhiteSpace(s)));

    public string StatusLabel => IsActive ? "In service" : "Off road";
    public Microsoft.Maui.Graphics.Color StatusColor => IsActive
        ? SalesPortal.MAUI.Services.ThemeColors.Get("Success", "#0F172A")
        : SalesPortal.MAUI.Services.ThemeColors.Get("Warning", "#0F172A");

    public bool HasNoDriver => AssignedUserId == null;
}

public partial class AdminVehiclesViewModel : ObservableObject
{
    public record VehicleDto(
        int Id, string RegistrationNumber, string? VehicleType,
        decimal? CapacityKg, int? AssignedUserId, string? AssignedUserName, bool IsActive);

    private readonly IApiService _api;
    /// <summary>
    /// Initial count 1 and max 1: a second LoadAsync call waits for the first to finish rather than
    /// being skipped.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _message;

    public ObservableCollection<VehicleRow> Vehicles { get; } = new();

    public AdminVehiclesViewModel(IApiService api)
    {
        _api = api;
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            // A null response is treated as an empty list, so the empty-state message is shown.
            var dtos = await _api.GetAsync<List<VehicleDto>>("field/admin/vehicles") ?? new();
            var items = dtos
                // Active first, then alphabetical by registration within each group.
                .OrderByDescending(v => v.IsActive)
                .ThenBy(v => v.RegistrationNumber)
                .Select(v => new VehicleRow
                {
                    Id = v.Id,
                    RegistrationNumber = v.RegistrationNumber,
                    VehicleType = v.VehicleType,
                    CapacityKg = v.CapacityKg,
                    AssignedUserId = v.AssignedUserId,
                    AssignedUserName = v.AssignedUserName,
                    IsActive = v.IsActive,
                })
                .ToList();

            // Clearing and refilling happen in one main-thread callback, since the collection is
            // bound to the UI.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Vehicles.Clear();
                foreach (var v in items) Vehicles.Add(v);
                Message = items.Count == 0
                    ? "No vehicles yet. A delivery cannot be loaded onto one until it exists here."
                    : null;
            });
        }
        catch (Exception ex) { Message = "Could not load vehicles: " + ex.Message; }
        finally
        {
            // These run on success and on failure, so the busy and refresh indicators always stop
            // and the gate is always released.
            IsBusy = false;
            IsRefreshing = false;
            _gate.Release();
        }
    }

    [RelayCommand]
    private async Task AddVehicleAsync()
    {
        if (Shell.Current != null)
            await Shell.Current.GoToAsync("adminvehicleedit");
    }

    [RelayCommand]
    private async Task EditVehicleAsync(VehicleRow? row)
    {
        // A null row or no active Shell makes this a no-op.
        if (row == null || Shell.Current == null) return;
        await Shell.Current.GoToAsync($"adminvehicleedit?vehicleId={row.Id}");
    }
}
