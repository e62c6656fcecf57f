/*
 * Declares tenant-scoped listing, upsert and deletion of offers, plus a lookup of active offers
 * for an API client that also takes a signature header.
 */
namespace SalesPortal.Core.Interfaces;

public interface IOfferService
{
    Task<IReadOnlyList<OfferDto>> ListAsync(int tenantId, CancellationToken ct = default);
    Task<int> UpsertAsync(int tenantId, int? id, UpsertOfferRequest request, CancellationToken ct = default);
    Task DeleteAsync(int tenantId, int id, CancellationToken ct = default);
    Task<IReadOnlyList<ExternalOfferDto>> GetActiveForClientVerifiedAsync(Guid apiClientId, string signatureHeader, CancellationToken ct = default);
}
