// Stand-in for MAUI Essentials: Location, Geolocation and GeolocationRequest (Microsoft.Maui.Devices.Sensors).
// The headless device's GPS is whatever it was last told with `gps LAT LON` (Headless.Gps); before that it has
// no fix, and the calls answer null as a phone without a fix does.
using Maui.StandIn;

namespace Microsoft.Maui.Devices.Sensors;

public class Location
{
    public Location() { }

    public Location(double latitude, double longitude)
    {
        Latitude = latitude;
        Longitude = longitude;
    }

    public double Latitude { get; set; }

    public double Longitude { get; set; }

    /// <summary>Metres; null when the provider gave none.</summary>
    public double? Accuracy { get; set; }

    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    public bool IsFromMockProvider { get; set; }
}

public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

public class GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
{
    public GeolocationAccuracy DesiredAccuracy { get; set; } = accuracy;

    public TimeSpan Timeout { get; set; } = timeout;
}

public interface IGeolocation
{
    Task<Location?> GetLastKnownLocationAsync();
    Task<Location?> GetLocationAsync(GeolocationRequest request);
    Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken);
}

public static class Geolocation
{
    public static IGeolocation Default { get; } = new DeviceGeolocation();

    private sealed class DeviceGeolocation : IGeolocation
    {
        /// <summary>The fix as the device was given it, with the time it was given.</summary>
        public Task<Location?> GetLastKnownLocationAsync() => Task.FromResult(Headless.Gps);

        public Task<Location?> GetLocationAsync(GeolocationRequest request) => GetLocationAsync(request, default);

        /// <summary>A fresh fix: the device's position, stamped now.</summary>
        public Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            return Task.FromResult(Headless.Gps is { } gps
                ? new Location(gps.Latitude, gps.Longitude) { Accuracy = gps.Accuracy, IsFromMockProvider = gps.IsFromMockProvider }
                : null);
        }
    }
}
