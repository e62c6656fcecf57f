/*
 * Quote column storage, read and deleted as a whole per tenant.
 */
using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

public interface IQuoteColumnRepository : IRepository<QuoteColumn>
{
    Task<IEnumerable<QuoteColumn>> GetByTenantAsync(int tenantId, CancellationToken ct = default);
    Task DeleteByTenantAsync(int tenantId, CancellationToken ct = default);
}
