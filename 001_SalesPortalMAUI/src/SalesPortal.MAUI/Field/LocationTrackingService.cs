using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.Field;

/// <summary>
/// Sends the rep's position at the org's chosen interval while tracking is enabled. The platform runs the schedule
/// where it can; everywhere else a timer keeps it going while the app is around. Pings are only sent while online.
/// </summary>
public class LocationTrackingService : ILocationTrackingService
{
    private readonly IReferenceData _reference;
    private readonly IApiService _api;
    private readonly IAuthStateService _auth;
    private readonly IFeatureStateService _features;
    private readonly IBackgroundLocationController _platform;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private CancellationTokenSource? _loop;
    private DateTime _lastRecordedAt = DateTime.MinValue;

    public LocationTrackingService(IReferenceData reference, IApiService api, IAuthStateService auth,
        IFeatureStateService features, IBackgroundLocationController platform)
    {
        _reference = reference;
        _api = api;
        _auth = auth;
        _features = features;
        _platform = platform;
    }

    public bool IsTracking { get; private set; }

    public async Task StartAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            await StopInternalAsync();

            if (!await _auth.IsAuthenticatedAsync()) return;

            var settings = (await _reference.GetAsync(IReferenceData.Settled, default)).Settings;
            if (!settings.TrackingEnabled) return;

            // No subscription means no tracking, even when the org's settings say yes.
            if (!FeatureGate.Can(_features, "location_tracking")) return;
            if (!await _platform.EnsurePermissionAsync()) return;

            var interval = TimeSpan.FromSeconds(Math.Clamp(settings.PingIntervalSeconds, 60, 3600));
            IsTracking = true;

            // The platform owns the schedule where it can; otherwise keep a timer alive while the app runs.
            if (await _platform.StartAsync(interval, PostAsync)) return;

            _loop = new CancellationTokenSource();
            _ = RunAsync(interval, _loop.Token);
        }
        finally { _gate.Release(); }
    }

    public async Task StopAsync()
    {
        await _gate.WaitAsync();
        try { await StopInternalAsync(); }
        finally { _gate.Release(); }
    }

    private async Task StopInternalAsync()
    {
        if (_loop is not null)
        {
            await _loop.CancelAsync();
            _loop.Dispose();
            _loop = null;
        }
        IsTracking = false;
        await _platform.StopAsync();
    }

    private async Task RunAsync(TimeSpan interval, CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                await RecordOnceAsync(ct);
                await Task.Delay(interval, ct);
            }
        }
        catch (OperationCanceledException) { /* normal */ }
        catch { /* never let tracking take the app down */ }
    }

    public async Task RecordOnceAsync(CancellationToken ct = default)
    {
        if (!await _auth.IsAuthenticatedAsync()) return;

        try
        {
            // Debounce so overlapping timer ticks and lifecycle gaps do not fire several position prompts back to
            // back.
            if (!await ShouldRecordAsync()) return;

            var location = await _platform.GetPositionAsync(ct);
            if (location is null) return;

            await PostAsync(location);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch
        {
            // A failed ping should never take the app down; the next one will try again.
        }
    }

    private async Task<bool> ShouldRecordAsync()
    {
        var settings = (await _reference.GetAsync(IReferenceData.Settled, default)).Settings;
        if (!settings.TrackingEnabled) return false;
        if (!FeatureGate.Can(_features, "location_tracking")) return false;

        var minGap = TimeSpan.FromSeconds(Math.Clamp(settings.PingIntervalSeconds, 60, 3600) / 2d);
        return DateTime.UtcNow - _lastRecordedAt >= minGap;
    }

    private async Task PostAsync(TrackedPosition location)
    {
        try
        {
            if (!await _auth.IsAuthenticatedAsync()) return;
            if (!await ShouldRecordAsync()) return;          // rechecked: a prompt later may have overlapped

            _lastRecordedAt = DateTime.UtcNow;              // claimed first so no other path posts the same fix twice
            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet) return;

            SyncPingDto ping = new(location.Latitude, location.Longitude, location.Accuracy,
                location.FixedAtUtc ?? DateTime.UtcNow, _platform.BatteryPercent());

            await _api.PostAsync<SyncPushResponse>("field/sync/push",
                new SyncPushRequest(null, null, null, new[] { ping }, null, null, null));
        }
        catch
        {
            // Tracking is best-effort.
        }
    }
}
