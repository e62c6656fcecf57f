/*
 * Notification log storage, with lookups by quote and a paged listing per tenant.
 */
using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

public interface INotificationLogRepository : IRepository<NotificationLog>
{
    Task<IEnumerable<NotificationLog>> GetByQuoteAsync(int quoteId, CancellationToken ct = default);
    /// <summary>
    /// pageSize comes before page in the argument order.
    /// </summary>
    Task<IEnumerable<NotificationLog>> GetByTenantAsync(int tenantId, int pageSize, int page, CancellationToken ct = default);
}
