/*
 * Records for a work-day check-in: the request with an optional position, and that day's check-in
 * and check-out state.
 */
namespace SalesPortal.Core.Interfaces;

public record DayCheckInRequest(
    DateTime WorkDate,
    double? Latitude,
    double? Longitude,
    double? AccuracyMetres);

public record DayCheckInDto(
    DateTime WorkDate,
    DateTime? CheckedInAt,
    double? CheckedInLatitude,
    double? CheckedInLongitude,
    string? CheckedInPlaceName,
    DateTime? CheckedOutAt,
    string? CheckedOutPlaceName);
