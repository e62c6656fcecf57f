namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Runs the IMAP pull in the background (no logged-in request to carry the config), connecting with each
/// enabled inbox connection's own credentials and pulling new messages.
/// </summary>
public interface IInboxSyncJob
{
    /// <summary>One pass for a single tenant's connection.</summary>
    Task RunForTenantAsync(int tenantId, CancellationToken ct = default);

    /// <summary>One pass for one enabled connection — what the per-tenant recurring job calls.</summary>
    Task<int> SyncConfigAsync(int inboxConfigurationId, CancellationToken ct = default);
}
