namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Applies the pull schedule. <see cref="ApplyAsync"/> re-arms the global sweep.
/// <see cref="ApplyForTenantAsync"/> brings ONE tenant's recurring job in line and is the call every settings save
/// makes, since the global path touches the whole tenant line.
/// </summary>
public interface IFlowPullScheduleService
{
    /// <summary>
    /// Re-arms only the global sweep. Per-tenant recurring jobs need ApplyForTenantAsync.
    /// </summary>
    Task ApplyAsync();
    Task ApplyForTenantAsync(int tenantId);
}
