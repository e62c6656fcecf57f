// Stand-in for MAUI Essentials: Map, MapLaunchOptions and NavigationMode (Microsoft.Maui.ApplicationModel).
// The headless device has no maps app: it reports the place and mode it was asked to open.
using System.Globalization;
using Maui.StandIn;

namespace Microsoft.Maui.ApplicationModel;

public enum NavigationMode { None, Driving }

public class MapLaunchOptions
{
    public string? Name { get; set; }

    public NavigationMode NavigationMode { get; set; }
}

public interface IMap
{
    Task OpenAsync(double latitude, double longitude, MapLaunchOptions options);
}

public static class Map
{
    public static IMap Default { get; } = new ReportingMap();

    private sealed class ReportingMap : IMap
    {
        public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            Headless.Report(string.Create(CultureInfo.InvariantCulture,
                $"map: {latitude},{longitude} {options.Name} ({options.NavigationMode})"));
            return Task.CompletedTask;
        }
    }
}
