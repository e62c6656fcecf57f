/*
 * Declares per-tenant quote column operations: read the list, replace it from requests, seed
 * defaults.
 */
using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

public interface IQuoteColumnService
{
    Task<IReadOnlyList<QuoteColumn>> GetForTenantAsync(int tenantId);
    Task ReplaceForTenantAsync(int tenantId, IEnumerable<QuoteColumnRequest> columns);
    Task SeedDefaultsAsync(int tenantId);
}
