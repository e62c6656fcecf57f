namespace SalesPortal.Core.Entities;

/// <summary>
/// One row of tracking and geofence settings per tenant. Defaults are an order radius of 100 m, a
/// shop match of 150 m, a ping every 300 s (5 minutes) and 30 days of ping retention.
/// </summary>
public class FieldSalesSettings : BaseEntity
{
    public int TenantId { get; set; }

    /// <summary>
    /// Order can only be logged within this distance of the shop's saved
    /// coordinates.
    /// </summary>
    public int OrderGeofenceRadiusMetres { get; set; } = 100;

    /// <summary>
    /// Radius within which a shop already on file is offered as a match.
    /// </summary>
    public int ShopMatchRadiusMetres { get; set; } = 150;

    public int PingIntervalSeconds { get; set; } = 300;

    /// <summary>
    /// Master switch for location tracking.
    /// </summary>
    public bool TrackingEnabled { get; set; } = true;

    /// <summary>
    /// How many days of location pings are kept.
    /// </summary>
    public int LocationPingRetentionDays { get; set; } = 30;

    public Tenant Tenant { get; set; } = null!;
}
