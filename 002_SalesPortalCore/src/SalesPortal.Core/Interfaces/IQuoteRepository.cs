/*
 * Quote storage beyond the generic repository: detail and client-token lookups, salesperson and
 * tenant listings, due follow-ups, per-tenant quote numbers and activity entries.
 */
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public interface IQuoteRepository : IRepository<Quote>
{
    Task<Quote?> GetWithDetailsAsync(int quoteId, CancellationToken ct = default);
    /// <summary>
    /// Looks up by token alone, with no tenant id, and may return null.
    /// </summary>
    Task<Quote?> GetByClientTokenAsync(string token, CancellationToken ct = default);
    Task<IEnumerable<Quote>> GetBySalesPersonAsync(int salesPersonId, int tenantId, CancellationToken ct = default);
    Task<IEnumerable<Quote>> GetByTenantAsync(int tenantId, QuoteStatus? status = null, CancellationToken ct = default);
    /// <summary>
    /// upToDate bounds which follow-ups count as due, and no tenant id is taken.
    /// </summary>
    Task<IEnumerable<Quote>> GetFollowUpsDueAsync(DateTime upToDate, CancellationToken ct = default);
    /// <summary>
    /// Numbers are generated per tenant id.
    /// </summary>
    Task<string> GenerateQuoteNumberAsync(int tenantId, CancellationToken ct = default);
    Task<QuoteActivity> AddActivityAsync(QuoteActivity activity, CancellationToken ct = default);
}
