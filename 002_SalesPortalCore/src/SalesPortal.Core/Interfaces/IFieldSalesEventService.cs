namespace SalesPortal.Core.Interfaces;

/// <summary>
/// "A field event happened" — the single point both paths call: the external field-sales API's group events and
/// the distribution sync's pushes.
/// </summary>
public interface IFieldSalesEventService
{
    /// <summary>A shop just flipped to verified.</summary>
    Task MarkShopVerifiedAsync(int tenantId, ShopVerifiedData data, CancellationToken ct = default);

    /// <summary>A background location ping, as captured.</summary>
    Task RecordVisitLocationAsync(int tenantId, VisitLocationData data, CancellationToken ct = default);

    /// <summary>
    /// Like the other members, photos arrive through this single entry point whether they come from
    /// the external API or a sync push.
    /// </summary>
    Task AttachVisitPhotoAsync(int tenantId, VisitPhotoData data, CancellationToken ct = default);

    /// <summary>
    /// Cart orders also arrive here from either path.
    /// </summary>
    Task CaptureCartOrderAsync(int tenantId, CartOrderData data, CancellationToken ct = default);
}
