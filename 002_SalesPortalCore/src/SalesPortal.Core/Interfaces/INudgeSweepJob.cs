namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Runs the daily custom-template sweep. Decoupled from the scheduler so
/// it can be exercised in tests without Hangfire.
/// </summary>
public interface INudgeSweepJob
{
    /// <summary>Sweep every enabled tenant whose send time has come today.</summary>
    Task RunAllAsync(CancellationToken ct = default);

    /// <summary>Sweep one tenant (ignores send-time).</summary>
    Task<int> RunForTenantAsync(int tenantId, CancellationToken ct = default);
}
