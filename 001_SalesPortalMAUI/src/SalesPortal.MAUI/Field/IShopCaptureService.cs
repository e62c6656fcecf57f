using SalesPortal.Core.Interfaces;

namespace SalesPortal.MAUI.Field;

/// <summary>
/// Register-a-new-shop-in-the-field flow: the caller supplies the shop details.
/// </summary>
public interface IShopCaptureService
{
    /// <summary>
    /// Save a brand-new shop.  Returns the local cache id and whether an outbox row was queued.
    /// </summary>
    Task<(Guid ClientRefId, bool LocationCaptured, CaptureResult Result)> RegisterShopAsync(
        string shopName,
        string? ownerName,
        string? phone,
        string? category,
        string? city,
        string? address,
        CancellationToken ct = default);
}
