/*
 * Display row for an outstanding balance, with flags derived from it for collection, aged debt and
 * the colour of the amount.
 */
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

public class OutstandingRow
{
    public string Name { get; init; } = "";
    public int? ShopId { get; init; }
    public string Detail { get; init; }
    public decimal Outstanding { get; init; }

    public decimal? CreditLimit { get; init; }
    public bool IsOverCreditLimit { get; init; }

    public decimal Over90 { get; init; }

    /// <summary>
    /// Collection is possible only with a positive shop id; a null or zero id gives false.
    /// </summary>
    public bool CanCollect => ShopId.HasValue && ShopId.Value > 0;
    public bool HasOver90 => Over90 > 0m;
    public string Over90Label => $"₹{Over90:N0} over 90 days";
    public Color AmountColor => (IsOverCreditLimit || Over90 > 0m) ? ThemeColors.Get("Danger", "#0F172A") : ThemeColors.Get("Warning", "#0F172A");
}
