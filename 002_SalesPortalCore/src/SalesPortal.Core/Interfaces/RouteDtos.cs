/*
 * Immutable records for a route: its assigned user, active flag, weekdays and shop rows, each row
 * with a sort order and optional coordinates.
 */
namespace SalesPortal.Core.Interfaces;

public record RouteShopRowDto(
    int Id,
    int ShopId,
    string ShopName,
    string? Address,
    int SortOrder,
    double? Latitude,
    double? Longitude);

public record RouteDto(
    int Id,
    string Name,
    string? Code,
    int? AssignedUserId,
    string? AssignedUserName,
    bool IsActive,
    IReadOnlyList<DayOfWeek> Days,
    IReadOnlyList<RouteShopRowDto> Shops);
