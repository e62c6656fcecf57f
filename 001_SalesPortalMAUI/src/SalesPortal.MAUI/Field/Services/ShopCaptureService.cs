using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;

namespace SalesPortal.MAUI.Field;

/// <summary>
/// Adding a shop. 
/// </summary>
public class ShopCaptureService : IShopCaptureService
{
    private readonly IReferenceData _reference;
    private readonly ICaptureSender _sender;

    public ShopCaptureService(IReferenceData reference, ICaptureSender sender)
    {
        _reference = reference;
        _sender = sender;
    }

    /// <summary>
    /// Register a new shop. Returns its phone-made id so the page can send a location for it if needed. </summary>
    public async Task<(Guid ClientRefId, bool LocationCaptured, CaptureResult Result)>
        RegisterShopAsync(string shopName, string ownerName, string phone, string category,
            string city, string address, CancellationToken ct = default)
    {
        // Made before any check, so even a blocked attempt returns an id. The same id goes into
        // the row sent.
        var clientRefId = Guid.NewGuid();

        // Nothing can be sent right now: say why and stop.
        var reason = _sender.BlockedReason();
        if (reason != null)
            return (clientRefId, false, new CaptureResult(CaptureDispatch.NotSent, reason));

        // Where the phone is right now, while it is right here.
        double? lat = null, lng = null;
        // Location is best effort. Any failure here leaves lat and lng null, and the shop is still
        // sent.
        try
        {
            // Waits up to one minute for a fix.
            var (_, location) = await OrderCaptureService.TryGetCurrentFixAsync(TimeSpan.FromMinutes(1), ct);
            lat = location?.Latitude;
            lng = location?.Longitude;
        }
        catch { }

        var row = new SyncShopDto(clientRefId, shopName, ownerName, phone, category, city, address,
            lat, lng, DateTime.UtcNow);

        var result = await _sender.SendShopAsync(row, "the shop", ct);

        // Not taken by the server: the earlier list is still worth keeping.
        if (result.Dispatch != CaptureDispatch.Sent)
            return (clientRefId, lat != null && lng != null, result);

        // Only runs after the server took the shop. The held company data is dropped so the next
        // read fetches again.
        _reference.Invalidate();
        return (clientRefId, lat != null && lng != null, result);
    }
}
