/*
 * Declares the field app's location contract: permission, periodic position callbacks, a one-off
 * position and battery percent.
 */
namespace SalesPortal.MAUI.Field;

public interface IBackgroundLocationController
{
    Task<bool> EnsurePermissionAsync();

    /// <summary>
    /// The shown implementation returns false and never invokes onPosition.
    /// </summary>
    Task<bool> StartAsync(TimeSpan interval, Func<TrackedPosition, Task> onPosition);

    Task StopAsync();

    /// <summary>
    /// Null when no fix or last-known position can be had.
    /// </summary>
    Task<TrackedPosition?> GetPositionAsync(CancellationToken ct = default);

    int? BatteryPercent();
}
