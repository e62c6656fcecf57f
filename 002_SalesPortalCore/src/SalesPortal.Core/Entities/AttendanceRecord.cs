using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

/// <summary>
/// One staff member's marked attendance for one calendar day. A record
/// exists only for days somebody was actually marked (Present/Absent/
/// Half day/Leave); an unmarked day simply has no row.
/// </summary>
public class AttendanceRecord : BaseEntity
{
    public int TenantId { get; set; }

    public int StaffMemberId { get; set; }

    public DateTime WorkDate { get; set; }

    /// <summary>
    /// AttendanceStatus has no 0 member, so Status must be set explicitly. An unset Status reads as
    /// 0 and matches no status.
    /// </summary>
    public AttendanceStatus Status { get; set; }

    /// <summary>
    /// Source has no default either. Latitude, Longitude and DistanceMetres are expected only when
    /// Source is Self.
    /// </summary>
    public AttendanceSource Source { get; set; }

    /// <summary>
    /// When the attendance was marked.
    /// </summary>
    public DateTime MarkedAt { get; set; }

    public int? MarkedByUserId { get; set; }

    /// <summary>
    /// Only populated for a self-mark (AttendanceSource.Self) —
    /// position and distance-from-office at the moment of marking.
    /// </summary>
    public double? Latitude { get; set; }

    public double? Longitude { get; set; }

    public double? DistanceMetres { get; set; }

    public string? Note { get; set; }

    public StaffMember StaffMember { get; set; } = null!;
}
