/*
 * Join row placing one shop on one route; SortOrder sets where that shop falls in the route's
 * visit sequence.
 */
namespace SalesPortal.Core.Entities;

public class SalesRouteShop : BaseEntity
{
    public int TenantId { get; set; }

    public int SalesRouteId { get; set; }

    public int ShopId { get; set; }

    /// <summary>
    /// Visit order within the route.
    /// </summary>
    public int SortOrder { get; set; }

    public SalesRoute SalesRoute { get; set; } = null!;

    public Shop Shop { get; set; } = null!;
}
