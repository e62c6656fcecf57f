namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Reference data pulled by the device in one sync. Every collection
/// is read-only.
/// </summary>
public record SyncReferenceDataDto(
    SyncSettingsDto Settings,
    SyncPaymentConfigDto Payment,
    IReadOnlyList<SyncProductDto> Products,
    IReadOnlyList<SyncMandatorySkuDto> MandatorySkus,
    IReadOnlyList<SyncOfferDto> Offers,
    IReadOnlyList<SyncRouteDto> Routes,
    IReadOnlyList<SyncDeliveryDto> Deliveries,
    DateTime ServerTimeUtc,
    IReadOnlyList<SyncShopSummaryDto>? Shops = null,
    IReadOnlyList<SyncReturnReasonDto>? ReturnReasons = null);
