/*
 * Immutable records carry attendance data: a request marking several staff members for one work
 * date, a monthly table of status counts and days worked for each staff member, and one caller's
 * own status with GPS distance and office radius.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record MarkAttendanceItem(int StaffMemberId, AttendanceStatus Status, string? Note);

public record MarkAttendanceRequest(DateTime WorkDate, IReadOnlyList<MarkAttendanceItem> Items);

public record AttendanceMonthRowDto(
    int StaffMemberId,
    string Name,
    StaffType StaffType,
    int Present, int HalfDay, int Absent, int Leave, int NotMarked,
    decimal DaysWorked);

public record AttendanceMonthDto(int Year, int Month, int DaysInPeriod, IReadOnlyList<AttendanceMonthRowDto> Rows);

public record MyAttendanceDto(
    DateTime WorkDate,
    AttendanceStatus? Status,
    AttendanceSource? Source,
    DateTime? MarkedAt,
    double? DistanceMetres,
    bool IsOfficeSet,
    int RadiusMetres);
