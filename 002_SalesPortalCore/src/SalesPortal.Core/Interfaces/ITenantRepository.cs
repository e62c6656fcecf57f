/*
 * Declares tenant data access on top of IRepository<Tenant>. It adds lookups by slug or id, a
 * listing filtered by an optional TenantStatus, and a check for whether a slug already exists.
 */
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public interface ITenantRepository : IRepository<Tenant>
{
    Task<Tenant?> GetBySlugAsync(string slug, CancellationToken ct = default);
    Task<Tenant?> GetWithBrandingAsync(int tenantId, CancellationToken ct = default);
    Task<Tenant?> GetWithFullDetailsAsync(int tenantId, CancellationToken ct = default);
    Task<IEnumerable<Tenant>> GetAllWithStatusAsync(TenantStatus? status, CancellationToken ct = default);
    Task<bool> SlugExistsAsync(string slug, int? excludeId = null, CancellationToken ct = default);
}
