/*
 * Generic create, read, update and delete contract for any BaseEntity type, keyed by an int id.
 */
using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

public interface IRepository<T> where T : BaseEntity
{
    /// <summary>
    /// The nullable result means a missing id can return null.
    /// </summary>
    Task<T?> GetByIdAsync(int id, CancellationToken ct = default);
    Task<IEnumerable<T>> GetAllAsync(CancellationToken ct = default);
    Task<T> AddAsync(T entity, CancellationToken ct = default);
    Task UpdateAsync(T entity, CancellationToken ct = default);
    Task DeleteAsync(int id, CancellationToken ct = default);
}
