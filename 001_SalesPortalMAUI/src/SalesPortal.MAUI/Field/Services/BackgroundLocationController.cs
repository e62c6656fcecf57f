namespace SalesPortal.MAUI.Field;

/// <summary>
/// Location access for the field app: permission, a one-off position, and battery level. Background tracking is not started here.</summary>
public class BackgroundLocationController : IBackgroundLocationController
{
    // Ask the OS for location access if it has not been granted yet.
    public async Task<bool> EnsurePermissionAsync()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        if (status != PermissionStatus.Granted)
            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        return status == PermissionStatus.Granted;
    }

    // Background tracking is not available here: StartAsync reports false and StopAsync does nothing.
    public Task<bool> StartAsync(TimeSpan interval,
                                 Func<TrackedPosition, Task> onPosition) => Task.FromResult(false);

    public Task StopAsync() => Task.CompletedTask;

    // On demand: the phone's current position, or the last known one.
    public async Task<TrackedPosition?> GetPositionAsync(CancellationToken ct = default)
    {
        try
        {
            // a fresh fix if one comes in time; else last known location
            var loc = await Geolocation.Default.GetLocationAsync(
                new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(20)), ct);
            loc ??= await Geolocation.Default.GetLastKnownLocationAsync();
            return loc is null ? null
                : new TrackedPosition(loc.Latitude, loc.Longitude, loc.Accuracy, loc.Timestamp.UtcDateTime);
        }
        catch
        {
            // no permission, or no location to be had.
            return null;
        }
    }

    public int? BatteryPercent()
    {
        try
        {
            return (int)Math.Round(Battery.Default.ChargeLevel * 100);
        }
        catch
        {
            return null;
        }
    }
}
