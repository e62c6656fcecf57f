namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Staff attendance: admin marking plus optional GPS self-marking.
/// </summary>
public interface IAttendanceService
{
    Task<AttendanceSettingsDto> GetSettingsAsync(int tenantId, CancellationToken ct);
    /// <summary>
    /// Returns the stored settings, so callers need no follow-up GetSettingsAsync call.
    /// </summary>
    Task<AttendanceSettingsDto> SaveSettingsAsync(int tenantId, SaveAttendanceSettingsRequest request, CancellationToken ct);

    Task<IReadOnlyList<StaffMemberDto>> GetStaffAsync(int tenantId, CancellationToken ct);

    /// <summary>
    /// Creates a new staff member (Id = 0) or updates an existing one
    /// (Id > 0 and belongs to this tenant).
    /// </summary>
    Task<int> SaveStaffAsync(int tenantId, SaveStaffMemberRequest request, CancellationToken ct);

    Task<AttendanceDayDto> GetDayAsync(int tenantId, DateTime workDate, CancellationToken ct);
    /// <summary>
    /// The admin's user id is passed separately because the request body itself identifies no
    /// marker.
    /// </summary>
    Task<AttendanceDayDto> MarkAsync(int tenantId, int adminUserId, MarkAttendanceRequest request, CancellationToken ct);

    Task<AttendanceMonthDto> GetMonthAsync(int tenantId, int year, int month, CancellationToken ct);

    /// <summary>
    /// Self-marking path — resolves the caller's own StaffMember link
    /// (User↔StaffMember) rather than trusting a client-supplied id.
    /// </summary>
    Task<MyAttendanceDto> GetMineAsync(int tenantId, int userId, CancellationToken ct);
    /// <summary>
    /// Takes the caller's user id, not a staff member id, for the same reason as GetMineAsync.
    /// </summary>
    Task<SelfMarkResultDto> MarkSelfAsync(int tenantId, int userId, SelfMarkRequest request, CancellationToken ct);
}
