using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;

namespace SalesPortal.MAUI.Field;

/// <summary>
/// The delivery round: the day's drops come with the company data, and a drop's outcome — what came back,
/// what was paid and how — goes to the server in one send, so payment and outcome cannot disagree.
/// </summary>
public class DeliveryCaptureService : IDeliveryCaptureService
{
    private readonly IReferenceData _reference;
    private readonly ICaptureSender _sender;

    public DeliveryCaptureService(IReferenceData reference, ICaptureSender sender)
    {
        _reference = reference;
        _sender = sender;
    }

    /// <summary>Asks the server each time: a drop planned in the office since should show on the round.</summary>
    public async Task<List<CachedDelivery>> GetForDateAsync(DateTime date) =>
        (await _reference.GetAsync(IReferenceData.Fresh)).DeliveriesOn(date).ToList();

    /// <summary>
    /// Settled lets a held copy answer, unlike GetForDateAsync, which asks the server each time.
    /// </summary>
    public async Task<CachedDelivery?> GetAsync(int deliveryId) =>
        (await _reference.GetAsync(IReferenceData.Settled)).Delivery(deliveryId);

    public async Task<IReadOnlyList<CachedReturnReason>> GetReturnReasonsAsync() =>
        (await _reference.GetAsync(IReferenceData.Settled)).ReturnReasons;

    public async Task<CaptureResult> CompleteAsync(int deliveryId,
        DeliveryStatus status,
        IReadOnlyList<PaymentEntry> payments,
        string? failureReason,
        IReadOnlyList<SyncDeliveryReturnLineDto>? returnedLines = null,
        Guid? returnClientRefId = null,
        CancellationToken ct = default)
    {
        // Nothing can be sent right now: say why and stop.
        if (_sender.BlockedReason() is { } reason)
            return new CaptureResult(CaptureDispatch.NotSent, reason);

        // Where the phone is as the drop is recorded, when it can tell.
        double? lat = null, lng = null;
        try
        {
            // Waits up to a minute for a fix before sending. No fix, or any exception, leaves lat
            // and lng null, and the drop is sent without a position.
            var (_, location) = await OrderCaptureService.TryGetCurrentFixAsync(TimeSpan.FromMinutes(1), ct);
            lat = location?.Latitude;
            lng = location?.Longitude;
        }
        catch { }

        // One timestamp serves both the delivered time and every payment. A failed drop carries no
        // delivered time.
        var now = DateTime.UtcNow;
        var update = new SyncDeliveryUpdateDto(
            deliveryId,
            status,
            status == DeliveryStatus.Failed ? null : now,
            lat,
            lng,
            failureReason,
            payments.Select(p => new SyncDeliveryPaymentDto(Guid.NewGuid(), p.Mode, p.Amount, p.Reference, now)).ToList(),
            returnedLines,
            returnClientRefId);

        var result = await _sender.SendDeliveryAsync(update, "the delivery", ct);

        // Taken: the round held on the phone is out of date now.
        if (result.Dispatch == CaptureDispatch.Sent)
            _reference.Invalidate();
        // A refused or unconfirmed send leaves the held round as it was.
        return result;
    }
}
