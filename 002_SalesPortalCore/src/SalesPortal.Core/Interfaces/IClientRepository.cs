/*
 * Tenant-scoped client lookups added to the generic client repository operations.
 */
using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

public interface IClientRepository : IRepository<Client>
{
    Task<IEnumerable<Client>> GetByTenantAsync(int tenantId, CancellationToken ct = default);
    /// <summary>
    /// Nullable result: may return null when no client matches.
    /// </summary>
    Task<Client?> GetByPhoneAndTenantAsync(string phone, int tenantId, CancellationToken ct = default);
    Task<IEnumerable<Client>> SearchAsync(int tenantId, string term, CancellationToken ct = default);
}
