namespace SalesPortal.Core.Interfaces;

/// <summary>The tenant's return reasons.</summary>
public interface IReturnReasonService
{
    /// <summary>
    /// Reads take no userId, unlike SaveAsync.
    /// </summary>
    Task<IReadOnlyList<ReturnReasonDto>> GetAsync(int tenantId, bool includeInactive, CancellationToken ct);

    /// <summary>Adds or edits a reason; returns its id.</summary>
    Task<int> SaveAsync(int tenantId, int userId, SaveReturnReasonRequest request, CancellationToken ct);

    /// <summary>Seeds the starter set for a tenant.</summary>
    Task EnsureDefaultsAsync(int tenantId, CancellationToken ct);
}
