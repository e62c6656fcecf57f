/*
 * Follow-up storage: the generic repository plus queries by salesperson, by tenant, by pending
 * date and over an upcoming window.
 */
using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

public interface IFollowUpRepository : IRepository<FollowUp>
{
    Task<IEnumerable<FollowUp>> GetBySalesPersonAsync(int salesPersonId, CancellationToken ct = default);
    Task<IEnumerable<FollowUp>> GetByTenantAsync(int tenantId, CancellationToken ct = default);
    /// <summary>
    /// Takes only a date, with no tenant or salesperson id.
    /// </summary>
    Task<IEnumerable<FollowUp>> GetPendingForDateAsync(DateTime date, CancellationToken ct = default);
    /// <summary>
    /// days sets how far ahead the window reaches for one salesperson.
    /// </summary>
    Task<IEnumerable<FollowUp>> GetUpcomingAsync(int salesPersonId, int days, CancellationToken ct = default);
}
