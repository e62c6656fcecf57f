/*
 * Holds one snapshot of the company data as read-only lists plus settings, and answers lookups by
 * filtering those lists in memory. Each lookup walks its whole list on every call and returns a
 * new list, so callers can keep the result without it changing under them.
 */
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;

namespace SalesPortal.MAUI.Field;
/// <summary>
/// The company data. </summary>
public sealed class Reference
{
    public required IReadOnlyList<CachedProduct> Products { get; init; }
    public required IReadOnlyList<CachedMandatorySku> MandatorySkus { get; init; }
    public required IReadOnlyList<CachedOffer> Offers { get; init; }
    public required IReadOnlyList<CachedRoute> Routes { get; init; }
    public required IReadOnlyList<CachedRouteShop> RouteShops { get; init; }
    public required IReadOnlyList<CachedShop> Shops { get; init; }
    public required IReadOnlyList<CachedDelivery> Deliveries { get; init; }
    /// <summary>
    /// Defaults to empty, so a snapshot built without return reasons reads as none rather than
    /// null.
    /// </summary>
    public IReadOnlyList<CachedReturnReason> ReturnReasons { get; init; } = Array.Empty<CachedReturnReason>();
    public required CachedSettings Settings { get; init; }

    /// <summary>
    /// Set when the snapshot is built; ReferenceData compares it with a caller's maximum age to
    /// decide whether the copy is still fresh.
    /// </summary>
    public DateTime FetchedAt { get; init; } = DateTime.UtcNow;

    /// <summary>The day's visit list for one route, in the route's sort order.</summary>
    public IReadOnlyList<CachedRouteShop> ShopsOnRoute(int routeId) =>
        RouteShops.Where(s => s.RouteId == routeId).OrderBy(s => s.SortOrder).ToList();

    /// <summary>The deliveries scheduled for one day. Date part only.</summary>
    public IReadOnlyList<CachedDelivery> DeliveriesOn(DateTime date) =>
        Deliveries.Where(d => d.ScheduledDate.Date == date.Date).ToList();

    /// <summary>
    /// The first delivery with this id, or null when there is none.
    /// </summary>
    public CachedDelivery? Delivery(int id) => Deliveries.FirstOrDefault(d => d.Id == id);
}
