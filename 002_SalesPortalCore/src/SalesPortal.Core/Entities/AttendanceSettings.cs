namespace SalesPortal.Core.Entities;

/// <summary>
/// One row per tenant — a tenant's office location and check-in
/// radius for GPS self-marking.
/// </summary>
public class AttendanceSettings : BaseEntity
{
    public int TenantId { get; set; }

    /// <summary>
    /// When both coordinates are null, no office point is set. The radius defaults to 100 m.
    /// </summary>
    public double? OfficeLatitude { get; set; }

    public double? OfficeLongitude { get; set; }

    public int RadiusMetres { get; set; } = 100;
}
