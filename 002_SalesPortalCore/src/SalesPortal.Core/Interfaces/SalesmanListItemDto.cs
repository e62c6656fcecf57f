/*
 * Immutable record for one salesman list row, with shop and order counts.
 */
namespace SalesPortal.Core.Interfaces;

public record SalesmanListItemDto(
    int Id,
    string WaId,
    string Name,
    int ShopCount,
    int OrderCount,
    DateTime? LastSeenAt,
    bool NudgedToday);
