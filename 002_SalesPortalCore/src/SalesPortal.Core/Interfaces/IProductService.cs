/*
 * Declares tenant-scoped create, update and delete operations for products; only creation also
 * takes a user id.
 */
using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

public interface IProductService
{
    Task<Product> CreateAsync(int tenantId, int userId, ProductRequest request);
    Task<Product> UpdateAsync(int productId, int tenantId, ProductRequest request);
    Task DeleteAsync(int productId, int tenantId);
}
