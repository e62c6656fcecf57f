/*
 * Sync contract for one user's device: pulls reference data and pushes a batch request, both
 * scoped by tenant and user.
 */
namespace SalesPortal.Core.Interfaces;

public interface IFieldDistributionSyncService
{
    Task<SyncReferenceDataDto> GetReferenceDataAsync(int tenantId, int userId, CancellationToken ct);
    Task<SyncPushResponse> PushAsync(int tenantId, int userId, SyncPushRequest request, CancellationToken ct);
}
