using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;

namespace SalesPortal.MAUI.Field;

/// <summary>
/// Reading and recording of deliveries for the field pages.
/// </summary>
public interface IDeliveryCaptureService
{
    /// <summary>The deliveries scheduled for one day.</summary>
    Task<List<CachedDelivery>> GetForDateAsync(DateTime date);

    Task<CachedDelivery?> GetAsync(int deliveryId);

    /// <summary>The choices for the return-reasons dropdown.</summary>
    Task<IReadOnlyList<CachedReturnReason>> GetReturnReasonsAsync();

    /// <summary>Record a delivery's outcome.</summary>
    Task<CaptureResult> CompleteAsync(int deliveryId,
        DeliveryStatus status,
        IReadOnlyList<PaymentEntry> payments,
        string? failureReason,
        IReadOnlyList<SyncDeliveryReturnLineDto>? returnedLines = null,
        Guid? returnClientRefId = null,
        CancellationToken ct = default);
}
