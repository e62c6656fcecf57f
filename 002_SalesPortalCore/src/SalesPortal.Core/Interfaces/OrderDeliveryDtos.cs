using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record ScheduleDeliveriesResultDto(int Created, int Updated, IReadOnlyList<string> Refused);

/// <summary>A payment collected on delivery.</summary>
public record DeliveryCollectionDto(PaymentMode Mode, decimal Amount, string? ReferenceNumber, DateTime CollectedAt);

/// <summary>Delivery details attached to an order in the order list.</summary>
public record OrderDeliveryDto(
    int DeliveryId,
    DateTime ScheduledDate,
    DeliveryStatus Status,
    int? DeliveryPersonUserId,
    string? DeliveryPersonName,
    string? VehicleRegistration,
    string? ScheduleNote,
    DateTime? ScheduleNoteAt,
    string? ScheduleNoteByName,
    IReadOnlyList<DeliveryCollectionDto>? Payments = null,
    string? FailureReason = null);

/// <summary>
/// The reasons offered if the shopkeeper doesn't take the goods.
/// The string is stored as the failure reason. "Other" asks for more
/// detail, which is stored prefixed with <see cref="OtherPrefix"/> so the plain word stands out in
/// the history.
/// </summary>
public static class DeliveryFailureReasons
{
    public const string Other = "Other";
    public const string OtherPrefix = "Other reason: ";
    /// An "other" reason has to be about something — short, but not blank or numbers/dashes only.
    public const int OtherMinLength = 5;
    public const int OtherMaxLength = 400;
    public static readonly IReadOnlyList<string> All = ["Shopkeeper refused", "Wrong order", "No cash", "Late delivery", Other];

    /// Null if the free-text detail is acceptable (at least five characters, with a letter among them); otherwise the message.
    public static string? OtherProblem(string? text)
    {
        var t = text?.Trim() ?? "";
        return t.Length < OtherMinLength || !t.Any(char.IsLetter)
            ? $"Write the reason in a few words — at least {OtherMinLength} letters."
            : null;
    }

    /// The string to store/show for a failure: the chip label, or "Other reason: <text>" for the other option.
    public static string Compose(string reason, string otherText) =>
        reason == Other ? OtherPrefix + otherText.Trim() : reason;
}
