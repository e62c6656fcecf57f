namespace SalesPortal.Core.Entities;

/// <summary>
/// A vehicle registered under a tenant; Delivery.VehicleId points at
/// this table.
/// </summary>
public class DeliveryVehicle : BaseEntity
{
    public int TenantId { get; set; }

    /// <summary>
    /// Defaults to an empty string, not null, so a vehicle with no number reads as blank.
    /// </summary>
    public string RegistrationNumber { get; set; } = string.Empty;

    public string? VehicleType { get; set; }

    /// <summary>
    /// Null means the capacity is unknown, which is different from a capacity of zero.
    /// </summary>
    public decimal? CapacityKg { get; set; }

    /// <summary>
    /// The user (driver) the vehicle is assigned to, if any.
    /// </summary>
    public int? AssignedUserId { get; set; }

    /// <summary>
    /// False when the vehicle has left the fleet but historical
    /// deliveries still point at it — keeps old Delivery.VehicleId
    /// values resolvable for reporting without leaving the now-gone
    /// vehicle selectable for new dispatches.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public Tenant Tenant { get; set; } = null!;

    public User? AssignedUser { get; set; }
}
