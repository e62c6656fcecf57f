using SalesPortal.Core.Models;
using SalesPortal.Core.Time;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>One row of the Order Book — a pending customer order with the context
/// the desk needs at a glance (who, where, how many lines).</summary>
public class OrderBookRow : ShopOrderRow
{
    /// <summary>
    /// Defaults to empty so BookSubtitle-style bindings never see null; the DTO value is assigned
    /// as-is.
    /// </summary>
    public string ShopName { get; init; } = "";

    /// <summary>The order's shop; null when the row has no recorded shop.</summary>
    public int? ShopId { get; init; }

    /// <summary>The shop's address (null when the shop has none on file).</summary>
    public string? ShopAddress { get; init; }

    /// <summary>
    /// Whitespace-only addresses count as none, so the address line hides instead of showing blank.
    /// </summary>
    public bool HasShopAddress => !string.IsNullOrWhiteSpace(ShopAddress);

    /// <summary>"{code} · {dd MMM, HH:mm IST} · {N item(s)} · {placed by}" on one
    /// muted line, omitting any part that's blank.</summary>
    public string BookSubtitle =>
        string.Join(" · ", new[] { Reference, $"{Ist.ToIst(PlacedAt):dd MMM, HH:mm}",
            ItemCount == 1 ? "1 item" : $"{ItemCount} items", PlacedByName }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
}
