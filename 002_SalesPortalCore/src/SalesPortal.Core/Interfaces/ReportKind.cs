namespace SalesPortal.Core.Interfaces;

/// <summary>The device reports. Web retains the richer legacy reports.</summary>
public enum ReportKind
{
    Orders = 1,
    Collections = 2,
    Visits = 3,
    SkuMovement = 4,

    // The app's report hub names the same reports; the name travels in the URL, so the server reads both.
    Sales = Orders,
    /// <summary>
    /// Aliases share their target's value, so one switch cannot case both.
    /// </summary>
    OrdersAndCollections = Collections,
    Products = SkuMovement,
}
