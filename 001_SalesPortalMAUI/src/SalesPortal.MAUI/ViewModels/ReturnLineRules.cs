using CommunityToolkit.Mvvm.ComponentModel;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Models;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// The rules a return has to obey before it is allowed to be filed.
///
/// <para>
/// Kept in one place so that every surface that can file a return applies
/// the same checks.
/// </para>
///
/// <para>
/// <see cref="RefuseAsync"/> shows an alert itself, so a caller gets the
/// answer as a value and cannot skip showing the explanation.
/// </para>
///
/// <para>
/// <see cref="ToDto"/> builds the one DTO sent to the sale endpoint.
/// </para>
/// </summary>
public static class ReturnLineRules
{
    /// <summary>
    /// Whether a return breaks one of the rules – after having already told the
    /// user why, so the caller only has to stop.
    /// <c>false</c> means every rule passed and the return may be filed.
    /// </summary>
    /// <param name="allLines">
    /// All of the drop's stock, not just the part being returned –
    /// over-delivery is a fact about the whole drop.
    /// </param>
    /// <param name="returning">The lines that are actually coming back.</param>
    public static async Task<bool> RefuseAsync(IEnumerable<DeliveryLineRow> allLines, IReadOnlyList<DeliveryLineRow> returning)
    {
        // More than was ordered, delivered side.
        var overDelivered = allLines.FirstOrDefault(l => l.IsOverDelivered);
        // Checked over every line of the drop, including ones not coming back, so an
        // over-delivered line blocks a return that does not touch it. Only the first such line is
        // reported; the next shows after that one is corrected.
        if (overDelivered is not null)
        {
            // Awaiting the alert means the result comes back only after the user dismisses it.
            await Shell.Current.DisplayAlert(
                "More than was ordered",
                $"{overDelivered.Title}: {overDelivered.DeliveredText} marked as delivered, " +
                $"but only {overDelivered.OrderedQuantity:0.##} were ordered.",
                "OK");
            return true;
        }

        // More than was ordered, return side.
        var overReturned = returning.FirstOrDefault(l => l.IsOverReturned);
        // Only the lines in returning are checked here, unlike the delivered-side check above.
        if (overReturned is not null)
        {
            await Shell.Current.DisplayAlert(
                "More than was ordered",
                $"{overReturned.Title}: {overReturned.ReturnedQuantity:0.##} marked as coming back, " +
                $"but only {overReturned.OrderedQuantity:0.##} were ordered.",
                "OK");
            return true;
        }

        // A reason is per returned line, not chosen once per drop.
        var missingReason = returning.FirstOrDefault(l => l.SelectedReason is null);
        // ToDto also skips lines without a reason, so this alert is what stops them being dropped
        // without notice.
        if (missingReason is not null)
        {
            await Shell.Current.DisplayAlert(
                "Reason needed",
                $"Pick why {missingReason.Title} is coming back.",
                "OK");
            return true;
        }

        // Everything coming back is a refused drop, which is filed another way.
        if (returning.Count > 0
            && allLines.All(l => l.ReturnedQuantity >= l.OrderedQuantity))
        {
            // Reached only when something returns and every line has ReturnedQuantity at or above
            // OrderedQuantity. For example, ordered 4 and returned 4 on each line. The Count guard
            // stops an empty return from being refused.
            await Shell.Current.DisplayAlert(
                "Everything is coming back",
                "The shopkeeper is not keeping anything from this drop. " +
                "That is a refused drop, not a delivery with returns.",
                "OK");
            return true;
        }
        // Lines without a FieldOrderItemId are not checked here, and ToDto leaves them out.
        return false;
    }

    /// <summary>
    /// The return lines to send: which line, how much, which reason, and
    /// whether the stock is still sellable.
    ///
    /// <para>
    /// Only lines that are returning, belong to an order item and have a
    /// reason are included.
    /// </para>
    /// <para>
    /// <c>IsResaleable</c> travels on every return line rather than once for
    /// the whole drop, since one drop can put back sellable and broken stock
    /// at the same time.
    /// </para>
    /// </summary>
    public static List<SyncDeliveryReturnLineDto> ToDto(IEnumerable<DeliveryLineRow> returning)
        => returning
            .Where(l => l.IsReturning
                        && l.FieldOrderItemId.HasValue
                        && l.SelectedReason is not null)
            .Select(l => new SyncDeliveryReturnLineDto(
                l.FieldOrderItemId!.Value,
                l.ReturnedQuantity,
                l.SelectedReason!.Id,
                l.IsResaleable))
            .ToList();
}
