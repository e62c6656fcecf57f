namespace SalesPortal.Core.Interfaces;

/// <summary>
/// The forms pull: drain each submission endpoint's pending inbox and ack each one only once the forwarder
/// has taken it.
/// </summary>
public interface IFlowPullJob
{
    /// <summary>One pass for one tenant — the endpoints' forwarder, else the signed-in viewer's.</summary>
    Task<int> RunForTenantAsync(int tenantId, CancellationToken ct = default);

    /// <summary>Every tenant; the scheduler's entry point.</summary>
    Task RunAllAsync(CancellationToken ct = default);
}
