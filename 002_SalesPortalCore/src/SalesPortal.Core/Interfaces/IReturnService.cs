using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public interface IReturnService
{
    Task<int> CreateAsync(int tenantId, int userId, CreateReturnRequest request, CancellationToken ct);

    /// <summary>The drop-screen path: records what the customer sent back while the van is there. Returns the saved
    /// note's id.</summary>
    Task<int> CreateAtDeliveryAsync(int tenantId, int userId, int deliveryId, Guid clientRefId, DateTime returnedAt, IReadOnlyList<SyncDeliveryReturnLineDto> lines, CancellationToken ct);

    /// <summary>Replaces the returns recorded at a delivery with the given lines. Returns what changed.</summary>
    Task<DoorReturnChange> ReplaceAtDeliveryAsync(int tenantId, int userId, int deliveryId, IReadOnlyList<SyncDeliveryReturnLineDto> lines, CancellationToken ct);

    /// <summary>
    /// status and shopId are nullable, so either filter can be left off.
    /// </summary>
    Task<IReadOnlyList<ReturnNoteDto>> GetAsync(int tenantId, ReturnStatus? status, int? shopId, CancellationToken ct);
    /// <summary>
    /// The result is nullable, so callers must handle a missing note.
    /// </summary>
    Task<ReturnNoteDto?> GetByIdAsync(int tenantId, int id, CancellationToken ct);

    Task<bool> ApproveAsync(int tenantId, int id, int approverUserId, CancellationToken ct);
    /// <summary>
    /// Rejecting requires a reason string. Approving does not.
    /// </summary>
    Task<bool> RejectAsync(int tenantId, int id, int approverUserId, string reason, CancellationToken ct);
}
