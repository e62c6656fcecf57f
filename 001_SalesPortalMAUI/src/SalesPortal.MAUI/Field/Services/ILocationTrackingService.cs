namespace SalesPortal.MAUI.Field;

/// <summary>
/// StartAsync and StopAsync bracket a round. RecordOnceAsync takes a single reading on its own.
/// </summary>
public interface ILocationTrackingService
{
    /// <summary>True while recording locations.</summary>
    bool IsTracking { get; }

    /// <summary>Call from start of round - begins sending locations from now on.</summary>
    Task StartAsync(CancellationToken ct = default);

    /// <summary>Call from end of round - stops all sending of locations.</summary>
    Task StopAsync();

    /// <summary>Record one location now.</summary>
    Task RecordOnceAsync(CancellationToken ct = default);
}
