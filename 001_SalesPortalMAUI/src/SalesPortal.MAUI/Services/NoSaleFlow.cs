using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Field;

namespace SalesPortal.MAUI.Services;

/// <summary>
/// The no-order prompt — a reason sheet, and a field of their own only when
/// one is warranted.
/// </summary>
/// <remarks>
/// An explicit reason is what lets the day close with every shop accounted
/// for; a shop with no recorded outcome is otherwise indistinguishable from
/// one never called at.
///
/// Owned once so the call-plan path and a call of the rep's own make the
/// prompt identically.
/// </remarks>
public static class NoSaleFlow
{
    /// <summary>True only when the call was actually recorded.</summary>
    public static async Task<bool> RunAsync(
        IOrderCaptureService capture, int shopId, string shopName,
        double? shopLatitude, double? shopLongitude)
    {
        if (shopId == 0 || Shell.Current is null) return false;

        var choice = await Shell.Current.DisplayActionSheet(
            $"No order at {shopName}", "Cancel", null, NoSaleReasons.Labels);
        if (string.IsNullOrWhiteSpace(choice) || choice == "Cancel") return false;

        var reason = NoSaleReasons.FromLabel(choice);
        if (reason is null) return false;

        // "Something else" is the one reason needing words — it is the field
        // for everything the list did not anticipate, and leaving it blank
        // would make that label mean nothing at the desk.
        string? note = null;
        if (reason == VisitNoSaleReason.Other)
        {
            note = await Shell.Current.DisplayPromptAsync(
                "What happened?", "A few words is enough.",
                "Save", "Cancel", maxLength: 300);
            if (note is null) return false; // walked away without choosing
        }

        var (visitLogged, _, result) = await capture.LogNoSaleAsync(
            shopId, shopLatitude, shopLongitude, reason.Value, note);

        await Shell.Current.DisplayAlert(
            visitLogged ? "Visit recorded" : "Could not record the visit",
            visitLogged
                ? $"{shopName} — {NoSaleReasons.LabelFor(reason.Value)}."
                : result.Message,
            "OK");
        return visitLogged;
    }
}
