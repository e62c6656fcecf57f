namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Applies the inbox email-sync schedule as two layers, read independently:
/// <list type="bullet">
/// <item>the <b>global</b> background sweep;</item>
/// <item>the <b>per-tenant</b> <c>auto_sync_enabled</c> / <c>sync_interval_minutes</c> on the inbox connection
/// gating a recurring fetch job per tenant.</item>
/// </list>
/// <para><see cref="ApplyAsync"/> re-applies both layers for ALL tenants.
/// <see cref="ApplyForTenantAsync"/> re-syncs ONE tenant's recurring job and is the call a per-tenant save makes.</para>
/// </summary>
public interface IInboxScheduleService
{
    /// <summary>Executes both layers now against the current state. Safe to call repeatedly.</summary>
    Task ApplyAsync();

    /// <summary>Re-applies the recurring-sync layer for one tenant, leaving the rest of the tenant line untouched.</summary>
    Task ApplyForTenantAsync(int tenantId);
}
