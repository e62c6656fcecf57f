namespace SalesPortal.Core.Entities;

/// <summary>
/// One row per (route, day) pair, so "which beats are scheduled for
/// Monday" is a straightforward filter.
/// </summary>
public class SalesRouteSchedule : BaseEntity
{
    public int TenantId { get; set; }

    public int SalesRouteId { get; set; }

    /// <summary>
    /// Uses System.DayOfWeek, where Sunday is 0 and Saturday is 6.
    /// </summary>
    public DayOfWeek DayOfWeek { get; set; }

    public SalesRoute SalesRoute { get; set; } = null!;
}
