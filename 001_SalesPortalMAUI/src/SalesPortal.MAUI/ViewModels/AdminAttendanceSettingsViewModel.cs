/*
 * Lets an administrator view and change the office position and the radius within which staff may
 * mark themselves present. LoadAsync fills the text fields from the server's attendance settings,
 * UseHereAsync replaces the latitude and longitude with the phone's current position, and
 * SaveAsync checks the fields and posts them back. All three share IsBusy, Message and Info.
 * Coordinates are held as invariant-culture text so that formatting and parsing agree on every
 * device.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

public partial class AdminAttendanceSettingsViewModel : ObservableObject
{
    readonly IApiService api;

    [ObservableProperty]
    bool isBusy;

    [ObservableProperty]
    string? message;

    [ObservableProperty]
    string? info;

    [ObservableProperty]
    string? latitude;

    [ObservableProperty]
    string? longitude;

    [ObservableProperty]
    string radiusMetres = "100";

    public AdminAttendanceSettingsViewModel(IApiService api)
    {
        this.api = api;
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            var s = await api.GetAsync<AttendanceSettingsDto>("attendance/settings");
            if (s is null) return;
            // Six decimals in invariant culture, so 51.5074 becomes "51.507400" with a dot on
            // every device, which matches the invariant parse in SaveAsync.
            Latitude = s.OfficeLatitude?.ToString("0.000000", CultureInfo.InvariantCulture);
            Longitude = s.OfficeLongitude?.ToString("0.000000", CultureInfo.InvariantCulture);
            RadiusMetres = s.RadiusMetres.ToString();
            // A missing latitude is read as no office being set; otherwise any earlier Info text
            // is cleared.
            Info = s.OfficeLatitude is null
                ? "No office set yet, so nobody can mark themselves present. Stand in the office and tap Use where I am."
                : null;
        }
        catch (Exception ex) { Message = "Could not load: " + ex.Message; }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    async Task UseHereAsync()
    {
        IsBusy = true;
        Message = null;
        try
        {
            // Only a null location counts as failure; the returned result then picks which message
            // to show.
            var (result, location) = await OrderCaptureService.TryGetCurrentFixAsync(TimeSpan.Zero, CancellationToken.None);
            if (location is null)
            {
                Message = result switch
                {
                    GeofenceResult.PermissionDenied => "Location permission is off for this app.",
                    GeofenceResult.LocationServicesOff => "Location is switched off on this phone.",
                    _ => "Could not find where you are. Step near a window and try again.",
                };
                return;
            }
            // Only the fields change here; nothing is stored until SaveAsync runs.
            Latitude = location.Latitude.ToString("0.000000", CultureInfo.InvariantCulture);
            Longitude = location.Longitude.ToString("0.000000", CultureInfo.InvariantCulture);
            Info = location.Accuracy is { } a
                ? $"Position taken, accurate to about {a:0} m. Save to keep it."
                : "Position taken. Save to keep it.";
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    async Task SaveAsync()
    {
        double? lat = null, lon = null;
        // Both blank means saving with no office position. If either has text, both must parse and
        // lie in range, so "51.5" with an empty longitude is rejected.
        if (!string.IsNullOrWhiteSpace(Latitude) || !string.IsNullOrWhiteSpace(Longitude))
        {
            if (!double.TryParse(Latitude, NumberStyles.Float, CultureInfo.InvariantCulture, out var la)
                || !double.TryParse(Longitude, NumberStyles.Float, CultureInfo.InvariantCulture, out var lo)
                || la is < -90 or > 90 || lo is < -180 or > 180)
            {
                Message = "The office position is not valid. Tap Use where I am instead.";
                return;
            }
            lat = la; lon = lo;
        }
        // Checked after the coordinates, so a bad position is reported first; a radius of zero or
        // less is refused.
        if (!int.TryParse(RadiusMetres, out var radius) || radius <= 0)
        {
            Message = "Enter the distance in metres.";
            return;
        }
        IsBusy = true;
        try
        {
            var saved = await api.PostAsync<AttendanceSettingsDto>("attendance/settings", new SaveAttendanceSettingsRequest(lat, lon, radius));
            if (saved is not null)
            {
                // The server's reply replaces the shown radius and decides the Info text, so the
                // screen shows what the server returned.
                RadiusMetres = saved.RadiusMetres.ToString();
                Info = saved.OfficeLatitude is null
                    ? "Saved without an office position. Nobody can mark themselves present until one is set."
                    : $"Saved. Staff can mark themselves present within {saved.RadiusMetres} m of the office.";
            }
            // Cleared even when the reply is null, because the post did not throw.
            Message = null;
        }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }
}
