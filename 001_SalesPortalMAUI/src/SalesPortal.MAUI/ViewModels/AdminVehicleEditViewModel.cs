using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Create or edit one vehicle, and back through <c>GoToAsync("..")</c>.
///
/// The assigned driver is picked out of the active delivery staff, and
/// stored as a plain <c>UserId</c> reference. Leaving it blank is legal.
/// </summary>
[QueryProperty(nameof(VehicleId), "vehicleId")]
public partial class AdminVehicleEditViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty]
    private int _vehicleId;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string? _message;

    [ObservableProperty]
    private string _registrationNumber = "";

    [ObservableProperty]
    private string? _vehicleType;

    [ObservableProperty]
    private string? _capacityKg;

    [ObservableProperty]
    private bool _isActive = true;

    /// <summary>
    /// Index into <see cref="DriverNames"/> and the parallel id list.
    /// </summary>
    [ObservableProperty]
    private int _selectedDriverIndex;

    public ObservableCollection<string> DriverNames { get; } = new() { "No driver" };

    // Index-aligned with DriverNames: slot 0 is "No driver" and maps to null.
    private readonly List<int?> _driverIds = new() { null };

    public string Title => VehicleId > 0 ? "Edit vehicle" : "New vehicle";

    public AdminVehicleEditViewModel(IApiService api)
    {
        _api = api;
    }

    partial void OnVehicleIdChanged(int value) => OnPropertyChanged(nameof(Title));

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            await LoadDriversAsync();

            if (VehicleId > 0)
                await LoadVehicleAsync();
        }
        catch (Exception ex)
        {
            Message = "Could not open the vehicle: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    // Only active delivery staff may be assigned to a van, sorted by name so
    // the picker always reads A-Z no matter what order the API returned them in.
    private async Task LoadDriversAsync()
    {
        var staff = await _api.GetAsync<List<AdminRoutesViewModel.FieldStaffDto>>("field/admin/staff")
            ?? new List<AdminRoutesViewModel.FieldStaffDto>();

        // A deactivated driver drops off the picker; LoadVehicleAsync warns
        // when the van being edited is still assigned to one.
        var drivers = staff
            .Where(s => s.IsActive && s.Role == Core.Enums.UserRole.FieldStaff)
            .OrderBy(s => s.FullName)
            .ToList();

        DriverNames.Clear();
        _driverIds.Clear();
        DriverNames.Add("No driver");
        _driverIds.Add(null);

        foreach (var driver in drivers)
        {
            DriverNames.Add(driver.FullName);
            _driverIds.Add(driver.UserId);
        }

        if (drivers.Count == 0)
            Message = "No delivery staff yet — add one under Staff and they will appear here.";
    }

    private async Task LoadVehicleAsync()
    {
        var all = await _api.GetAsync<List<AdminVehiclesViewModel.VehicleDto>>("field/admin/vehicles")
            ?? new List<AdminVehiclesViewModel.VehicleDto>();

        var vehicle = all.FirstOrDefault(v => v.Id == VehicleId);
        if (vehicle is null)
        {
            Message = "That vehicle could not be loaded.";
            return;
        }

        RegistrationNumber = vehicle.RegistrationNumber;
        VehicleType = vehicle.VehicleType;
        CapacityKg = vehicle.CapacityKg?.ToString("0.##");
        IsActive = vehicle.IsActive;

        // Match by id, not by name.
        var i = _driverIds.IndexOf(vehicle.AssignedUserId);
        SelectedDriverIndex = i >= 0 ? i : 0;

        // The van points at someone who is no longer active delivery staff —
        // say so, rather than quietly showing "No driver" on a record that
        // still has one.
        if (vehicle.AssignedUserId is not null && i < 0)
        {
            Message = (vehicle.AssignedUserName ?? "The assigned driver")
                + " is no longer active delivery staff. Pick someone else, or saving will leave this vehicle without a driver.";
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (string.IsNullOrWhiteSpace(RegistrationNumber))
        {
            Message = "A registration number is required — it is how the van is identified on the board.";
            return;
        }

        decimal? capacity = null;
        if (!string.IsNullOrWhiteSpace(CapacityKg))
        {
            if (!decimal.TryParse(CapacityKg, out var parsed))
            {
                Message = "Capacity must be a number in kilograms, or left blank.";
                return;
            }

            capacity = parsed;
        }

        IsBusy = true;
        try
        {
            // A null vehicleId creates a new vehicle.
            await _api.PostAsync<object>("field/admin/vehicles", new
            {
                vehicleId = VehicleId <= 0 ? (int?)null : VehicleId,
                registrationNumber = RegistrationNumber.Trim(),
                vehicleType = string.IsNullOrWhiteSpace(VehicleType) ? null : VehicleType.Trim(),
                capacityKg = capacity,
                assignedUserId = SelectedDriverIndex >= 0 && SelectedDriverIndex < _driverIds.Count
                    ? _driverIds[SelectedDriverIndex]
                    : null,
                isActive = IsActive,
            });

            if (Shell.Current is not null)
                await Shell.Current.GoToAsync("..");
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
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("..");
    }
}
