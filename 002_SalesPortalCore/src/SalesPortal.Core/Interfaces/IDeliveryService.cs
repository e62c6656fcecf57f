/*
 * Declares delivery operations scoped to one tenant: listing undelivered orders, reading a given
 * date's board, creating a delivery, and assigning or batch-scheduling deliveries.
 */
namespace SalesPortal.Core.Interfaces;

public interface IDeliveryService
{
    Task<IReadOnlyList<DeliverableOrderDto>> GetUndeliveredOrdersAsync(int tenantId, CancellationToken ct);
    Task<IReadOnlyList<DeliveryBoardItemDto>> GetBoardAsync(int tenantId, DateTime date, CancellationToken ct);
    Task<int> CreateAsync(int tenantId, CreateDeliveryRequest request, CancellationToken ct);
    /// <summary>
    /// Assignment and batch scheduling also take the acting user's id, which creation does not.
    /// </summary>
    Task<bool> AssignAsync(int tenantId, int deliveryId, AssignDeliveryRequest request, int actingUserId, CancellationToken ct);
    Task<ScheduleDeliveriesResultDto> ScheduleManyAsync(int tenantId, ScheduleDeliveriesRequest request, int actingUserId, CancellationToken ct);
}
