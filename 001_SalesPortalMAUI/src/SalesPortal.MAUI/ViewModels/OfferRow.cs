/*
 * Holds one offer for display with init-only fields copied from the server data, and derives its
 * labels from them. The image path is resolved through MediaUrls, the price is shown with a
 * currency symbol and the validity is shown after conversion through Ist. Status combines the
 * active flag with expiry.
 */
using Microsoft.Maui.Graphics;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>One offer as a row, with its price, validity and status.</summary>
public class OfferRow
{
    public int Id { get; init; }
    public string Title { get; init; } = "";
    public string? Description { get; init; }
    public decimal? Price { get; init; }
    public string? Currency { get; init; }
    public string? ImageUrl { get; init; }
    public DateTime? ValidUntil { get; init; }
    public bool IsActive { get; init; }
    public int SortOrder { get; init; }

    public string? ImageSource => MediaUrls.Absolute(ImageUrl);
    public bool HasImage => ImageSource is not null;

    /// <summary>
    /// With no price the label is empty, and a blank currency falls back to the rupee sign. For
    /// example, 1500 in "usd" gives "$" plus 1500 with two decimals, while an unlisted code such as
    /// "AED" is written out followed by a space.
    /// </summary>
    public string PriceLabel => Price is { } p ? $"{(string.IsNullOrWhiteSpace(Currency) ? "₹" : Symbol(Currency!))}{p:N2}" : "";
    private static string Symbol(string currency) => currency.ToUpperInvariant() switch
    {
        "INR" => "₹", "USD" => "$", "EUR" => "€", "GBP" => "£", _ => currency + " ",
    };

    /// <summary>
    /// An offer is marked expired only when its converted date is before Ist.Today, so an offer
    /// valid until today still shows as Live.
    /// </summary>
    public bool HasExpired => ValidUntil is { } v && Ist.ToIst(v).Date < Ist.Today;
    public string ValidLabel => ValidUntil is { } v ? $"Until {Ist.ToIst(v):d MMM yyyy}" : "No end date";

    /// <summary>
    /// Off wins over Expired, so an offer that is both inactive and expired shows "Off".
    /// </summary>
    public string StatusLabel => !IsActive ? "Off" : HasExpired ? "Expired" : "Live";
    public Color StatusColor => !IsActive ? ThemeColors.Get("TextMuted", "#0F172A")
        : HasExpired ? ThemeColors.Get("Warning", "#0F172A") : ThemeColors.Get("Success", "#0F172A");
}
