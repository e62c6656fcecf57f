namespace SalesPortal.Core.Entities;

/// <summary>
/// A user's check-in and check-out for one working day.
/// </summary>
public class FieldDayCheckIn : BaseEntity
{
    public int TenantId { get; set; }

    public int UserId { get; set; }

    /// <summary>
    /// Stored separately from CheckedInAt so the day a check-in belongs
    /// to is a plain, timezone-free date.
    /// </summary>
    public DateTime WorkDate { get; set; }

    /// <summary>
    /// Non-nullable, unlike CheckedOutAt. A row with CheckedOutAt null is a day that was checked in
    /// but not yet checked out.
    /// </summary>
    public DateTime CheckedInAt { get; set; }

    public double? CheckedInLatitude { get; set; }

    public double? CheckedInLongitude { get; set; }

    public double? CheckedInAccuracyMetres { get; set; }

    public string? CheckedInPlaceName { get; set; }

    public DateTime? CheckedOutAt { get; set; }

    public double? CheckedOutLatitude { get; set; }

    public double? CheckedOutLongitude { get; set; }

    public string? CheckedOutPlaceName { get; set; }

    public Tenant Tenant { get; set; } = null!;

    public User User { get; set; } = null!;
}
