namespace SalesPortal.Core.Interfaces;

/// <summary>
/// The Pending-shop SLA sweep — pings route managers about stale approvals, and (when enabled) auto-approves
/// them past a tenant-chosen window. Never rejects, never auto-closes.
/// </summary>
public interface IFieldSalesSlaJob
{
    /// <summary>
    /// Sweeps every tenant. Each tenant's own setting decides whether auto-approval runs at all.
    /// </summary>
    Task RunAllAsync(CancellationToken ct = default);
}
