/*
 * Request records for recording a shop write-off and for reversing one with a reason.
 */
namespace SalesPortal.Core.Interfaces;

/// <summary>
/// WrittenOffAt and DeliveryId default to null when the caller omits them.
/// </summary>
public record RecordWriteOffRequest(
    int ShopId,
    decimal Amount,
    string Reason,
    DateTime? WrittenOffAt = null,
    int? DeliveryId = null);

public record ReverseWriteOffRequest(string Reason);
