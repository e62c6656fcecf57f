/*
 * Contract for reading and correcting completed delivery drops, with every call scoped by tenant
 * id and user id and carrying the caller's anyone flag.
 */
namespace SalesPortal.Core.Interfaces;

public interface IDeliveryRoundService
{
    Task<IReadOnlyList<CompletedDropDto>> GetCompletedAsync(int tenantId, int userId, bool anyone, DateTime? localDate, CancellationToken ct);
    Task<CompletedDropDetailDto> GetCompletedDropAsync(int tenantId, int userId, bool anyone, int deliveryId, CancellationToken ct);
    Task<CompletedDropDetailDto> GetOrderOutcomeAsync(int tenantId, int userId, bool anyone, int fieldOrderId, CancellationToken ct);
    /// <summary>
    /// Besides anyone, it takes a caller-supplied canChangePayments flag and the correction request
    /// for one delivery id.
    /// </summary>
    Task<CorrectDropResultDto> CorrectAsync(int tenantId, int userId, bool anyone, bool canChangePayments, int deliveryId, CorrectDropRequest request, CancellationToken ct);
}
