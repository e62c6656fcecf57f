using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities;

/// <summary>
/// A delivery person's record of actually physically delivering a
/// field order. Status is explicit here rather than derived from
/// money collected.
/// </summary>
public class Delivery : BaseEntity
{
    public int TenantId { get; set; }

    public int FieldOrderId { get; set; }

    /// <summary>
    /// Nullable matching FieldOrder.ShopId's own nullability — a
    /// delivery can originate from a field-order-without-a-shop too.
    /// </summary>
    public int? ShopId { get; set; }

    /// <summary>
    /// The delivery person's own user id, nullable because a tenant
    /// may dispatch before any assignment has been explicitly made.
    /// </summary>
    public int? DeliveryPersonUserId { get; set; }

    /// <summary>
    /// Optional link to the tenant's <see cref="DeliveryVehicle"/>.
    /// </summary>
    public int? VehicleId { get; set; }

    /// <summary>
    /// This is non-nullable, so an unset date reads as DateTime.MinValue rather than null.
    /// </summary>
    public DateTime ScheduledDate { get; set; }

    /// <summary>
    /// A new delivery starts Pending no matter what payments are attached to it.
    /// </summary>
    public DeliveryStatus Status { get; set; } = DeliveryStatus.Pending;

    public DateTime? DeliveredAt { get; set; }

    /// <summary>
    /// Proof-of-location for a state change.
    /// </summary>
    public double? DeliveredLatitude { get; set; }

    public double? DeliveredLongitude { get; set; }

    /// <summary>
    /// Free-text reason a delivery failed.
    /// </summary>
    public string? FailureReason { get; set; }

    /// <summary>
    /// Dispatcher's instruction attached at schedule time. Null = none.
    /// </summary>
    public string? ScheduleNote { get; set; }

    /// <summary>
    /// When ScheduleNote was last written.
    /// </summary>
    public DateTime? ScheduleNoteAt { get; set; }

    /// <summary>
    /// The user who wrote ScheduleNote.
    /// </summary>
    public int? ScheduleNoteByUserId { get; set; }

    /// <summary>
    /// Defaults to Online, so a delivery captured offline must set Offline explicitly. ClientRefId
    /// and SyncedAt stay null when nothing supplies them.
    /// </summary>
    public CaptureMode CaptureMode { get; set; } = CaptureMode.Online;

    public Guid? ClientRefId { get; set; }

    public DateTime? SyncedAt { get; set; }

    public Tenant Tenant { get; set; } = null!;

    public FieldOrder FieldOrder { get; set; } = null!;

    public Shop? Shop { get; set; }

    public User? DeliveryPersonUser { get; set; }

    public DeliveryVehicle? Vehicle { get; set; }

    /// <summary>
    /// Initialised empty so payments can be added without a null check.
    /// </summary>
    public ICollection<DeliveryPayment> Payments { get; set; } = new List<DeliveryPayment>();
}
