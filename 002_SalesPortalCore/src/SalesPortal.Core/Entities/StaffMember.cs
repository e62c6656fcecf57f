using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

/// <summary>
/// A person the tenant pays — sales staff, delivery staff, labour,
/// accounts, office. One table keyed by type rather than separate
/// per-type tables.
/// </summary>
public class StaffMember : BaseEntity
{
    public int TenantId { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Optional link to an existing user account. A sales/driver staff
    /// member is usually also a login user; office/labour staff often
    /// aren't.
    /// </summary>
    public int? UserId { get; set; }

    public string? PhoneNumber { get; set; }

    /// <summary>
    /// StaffType has no 0 member, so it must be set explicitly.
    /// </summary>
    public StaffType StaffType { get; set; }

    /// <summary>
    /// Soft off-switch: a departed staff member stops appearing in
    /// active lists but their AttendanceRecord history stays intact.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Null whenever UserId is null, which is the case for staff without a login.
    /// </summary>
    public User? User { get; set; }
}
