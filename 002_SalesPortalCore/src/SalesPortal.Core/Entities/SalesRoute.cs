namespace SalesPortal.Core.Entities;

/// <summary>
/// Named field-sales beat with its ordered shops and weekly schedule.
/// </summary>
public class SalesRoute : BaseEntity
{
    public int TenantId { get; set; }

    /// <summary>
    /// Optional short handle used to identify the beat in imports.
    /// </summary>
    public string? Code { get; set; }

    /// <summary>
    /// Name defaults to empty and Code is optional. Shops and Schedules start as empty lists, so
    /// they can be filled without a null check.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    public int? AssignedUserId { get; set; }

    public bool IsActive { get; set; } = true;

    public Tenant Tenant { get; set; } = null!;

    public User? AssignedUser { get; set; }

    public ICollection<SalesRouteShop> Shops { get; set; } = new List<SalesRouteShop>();

    public ICollection<SalesRouteSchedule> Schedules { get; set; } = new List<SalesRouteSchedule>();
}
