/*
 * Immutable records for staff location data: one user's trail of points and stops for a date, a
 * roster of field staff, and a live board listing each person's latest position.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record StaffTrailDto(
    int UserId,
    string UserName,
    DateTime Date,
    bool TrackingEnabled,
    IReadOnlyList<TrailPointDto> Points,
    IReadOnlyList<TrailStopDto> Stops);

public record FieldStaffDto(
    int UserId,
    string FullName,
    UserRole Role,
    bool IsActive);

/// <summary>
/// Every position field is nullable, so a person with no recorded fix can still be listed on the
/// board.
/// </summary>
public record LiveStaffPositionDto(
    int UserId,
    string FullName,
    UserRole Role,
    double? Latitude,
    double? Longitude,
    DateTime? RecordedAt,
    double? AccuracyMetres,
    int? BatteryPercent,
    string? PlaceName);

public record LiveStaffBoardDto(
    bool TrackingEnabled,
    int PingIntervalSeconds,
    DateTime AsOf,
    IReadOnlyList<LiveStaffPositionDto> People);

/// <summary>One happening in a staff member's day.</summary>
public record StaffActivityEntryDto(
    string Kind,
    DateTime At,
    string Title,
    string? Detail,
    decimal? Amount,
    double? Latitude,
    double? Longitude);
