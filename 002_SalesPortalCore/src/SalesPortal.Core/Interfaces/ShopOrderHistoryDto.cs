namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Per-shop order history powering the Staff → Shops drill-down. Splits the shop's orders into
/// active ("current") and terminal ("past") groups, plus running KPI totals.
/// </summary>
public record ShopOrderHistoryDto(
    int ShopId,
    string ShopName,
    IReadOnlyList<ShopOrderListItemDto> Current,
    IReadOnlyList<ShopOrderListItemDto> Past,
    decimal CurrentValue,
    decimal LifetimeValue,
    string? OwnerName = null,
    string? Phone = null,
    string? Category = null,
    string? Address = null,
    string? GstNumber = null,
    double? Latitude = null,
    double? Longitude = null,
    decimal Outstanding = 0m,
    decimal? CreditLimit = null);
