/*
 * Declares product queries on top of the generic repository contract; every query except the by-id
 * variant fetch is scoped by a tenant id.
 */
using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

public interface IProductRepository : IRepository<Product>
{
    Task<IEnumerable<Product>> GetByTenantAsync(int tenantId, bool activeOnly = false, CancellationToken ct = default);
    Task<IEnumerable<Product>> SearchAsync(int tenantId, string term, CancellationToken ct = default);
    /// <summary>
    /// The return type is a sequence, so the contract allows several products to share one code.
    /// </summary>
    Task<IEnumerable<Product>> FindByCodeAsync(int tenantId, string code, CancellationToken ct = default);
    Task<Product> GetWithVariantsAsync(int id, CancellationToken ct = default);
}
