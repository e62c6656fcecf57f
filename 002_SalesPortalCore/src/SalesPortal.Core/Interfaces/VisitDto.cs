/*
 * Immutable visit record; shop, close time, coordinates and location fields are nullable, and
 * photos come as a read-only list.
 */
namespace SalesPortal.Core.Interfaces;

public record VisitDto(
    int Id,
    string SalesmanName,
    string SalesmanWaId,
    string? ShopName,
    DateTime OpenedAt,
    DateTime? ClosedAt,
    double? Latitude,
    double? Longitude,
    string? LocationName,
    string? Address,
    IReadOnlyList<VisitPhotoDto> Photos);
