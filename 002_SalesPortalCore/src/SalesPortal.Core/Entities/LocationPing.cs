using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

public class LocationPing : BaseEntity
{
    public int TenantId { get; set; }

    public int UserId { get; set; }

    /// <summary>
    /// Latitude and Longitude are required here. AccuracyMetres and BatteryPercent stay null when
    /// the device did not report them.
    /// </summary>
    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public double? AccuracyMetres { get; set; }

    public DateTime RecordedAt { get; set; }

    /// <summary>
    /// Device battery level at the time of the ping, when reported.
    /// </summary>
    public int? BatteryPercent { get; set; }

    /// <summary>
    /// Whether the ping was sent live or replayed after being captured
    /// offline.
    /// </summary>
    public CaptureMode CaptureMode { get; set; } = CaptureMode.Online;

    public Tenant Tenant { get; set; } = null!;

    public User User { get; set; } = null!;
}
