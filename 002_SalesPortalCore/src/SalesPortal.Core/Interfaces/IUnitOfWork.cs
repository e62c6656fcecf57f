/*
 * Groups a repository for each entity set with save and transaction calls behind one disposable
 * object, so callers reach every repository through one instance.
 */
namespace SalesPortal.Core.Interfaces;

public interface IUnitOfWork : IDisposable
{
    ITenantRepository Tenants { get; }
    IUserRepository Users { get; }
    IClientRepository Clients { get; }
    IProductRepository Products { get; }
    IQuoteColumnRepository QuoteColumns { get; }
    IQuoteRepository Quotes { get; }
    IFollowUpRepository FollowUps { get; }
    INotificationLogRepository NotificationLogs { get; }

    Task<int> SaveChangesAsync(CancellationToken ct = default);
    Task BeginTransactionAsync(CancellationToken ct = default);
    Task CommitTransactionAsync(CancellationToken ct = default);
    Task RollbackTransactionAsync(CancellationToken ct = default);
    /// <summary>
    /// Takes the work as a delegate instead of separate begin, commit and rollback calls.
    /// </summary>
    Task ExecuteInTransactionAsync(Func<Task> action, CancellationToken ct = default);
}
