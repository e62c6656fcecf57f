namespace SalesPortal.Core.Interfaces;

/// <summary>Deletes <c>salesman_location_pings</c> older than the configured retention, per tenant.</summary>
public interface ILocationPingPurgeJob
{
    /// <summary>
    /// Sweeps every tenant using each one's configured retention, unlike PurgeTenantAsync, which
    /// takes retentionDays directly.
    /// </summary>
    Task<int> RunAllAsync(CancellationToken ct = default);

    /// <summary>One tenant's pass, for a save that has already overwritten its schedule — so tightening the
    /// window does not wait out the week.</summary>
    Task<int> PurgeTenantAsync(int tenantId, int retentionDays, CancellationToken ct = default);
}
