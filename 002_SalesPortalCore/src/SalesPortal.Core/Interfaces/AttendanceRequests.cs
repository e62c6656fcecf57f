/*
 * Records for saving attendance settings and for listing one day's attendance, whose rows nest
 * inside the day record.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record SaveAttendanceSettingsRequest(double? OfficeLatitude, double? OfficeLongitude, int RadiusMetres);

/// <summary>
/// The status, source and time fields are nullable, so a row can describe a staff member who has
/// nothing recorded that day.
/// </summary>
public record AttendanceDayRowDto(
    int StaffMemberId,
    string Name,
    StaffType StaffType,
    bool HasLogin,
    AttendanceStatus? Status,
    AttendanceSource? Source,
    DateTime? MarkedAt,
    double? DistanceMetres,
    string? Note,
    DateTime? CheckedInAt);

public record AttendanceDayDto(DateTime WorkDate, IReadOnlyList<AttendanceDayRowDto> Rows);
