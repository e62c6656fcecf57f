using System.Linq;
using SalesPortal.Core.Enums;

namespace SalesPortal.MAUI.Services;

/// <summary>
/// The reasons a rep can give for leaving a shop without an order, with the
/// label each is shown under.
/// </summary>
public static class NoSaleReasons
{
    public static string[] Labels => All.Select(r => r.Label).ToArray();

    public static VisitNoSaleReason? FromLabel(string label)
    {
        var match = All.FirstOrDefault(r => r.Label == label);
        return match.Label is null ? null : match.Reason;
    }

    public static string LabelFor(VisitNoSaleReason reason)
        => All.FirstOrDefault(r => r.Reason == reason).Label ?? reason.ToString();

    private static readonly (VisitNoSaleReason Reason, string Label)[] All =
    {
        (VisitNoSaleReason.ShopClosed, "Shop closed"),
        (VisitNoSaleReason.OwnerNotAvailable, "Owner not available"),
        (VisitNoSaleReason.EnoughStock, "Still has enough stock"),
        (VisitNoSaleReason.PriceOrCredit, "Price or credit issue"),
        (VisitNoSaleReason.WillOrderLater, "Will order later"),
        (VisitNoSaleReason.Other, "Something else"),
    };
}
