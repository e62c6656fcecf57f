namespace SalesPortal.Core.Interfaces;

/// <param name="RouteId">
///   Restrict to orders placed by staff who were assigned to this route's weekday on the order date.
///   Powers the per-route drill-down in the Staff Insights "Orders by route" tab.
/// </param>
/// <param name="ShopId">Restrict to orders placed against a specific shop (e.g. shop drill-down).</param>
public record OrderBookQuery(
    OrderBookFilter Filter = OrderBookFilter.All,
    DateTime? From = null,
    DateTime? To = null,
    int? PlacedByUserId = null,
    string? Search = null,
    int Take = 200,
    int? RouteId = null,
    int? ShopId = null);
