namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Read model for a single write-off row, including reversal
/// state.
/// </summary>
public record ShopWriteOffDto(
    int Id,
    int ShopId,
    string ShopName,
    decimal Amount,
    DateTime WrittenOffAt,
    string Reason,
    int? DeliveryId,
    string? BillNumber,
    string WrittenOffByName,
    bool IsReversed,
    DateTime? ReversedAt,
    string? ReversedByName,
    string? ReversalReason);

/// <summary>
/// Outcome of an attempted write-off. <paramref name="Outcome"/>
/// tells what kind of result the attempt produced.
/// </summary>
public record RecordWriteOffResult(
    bool Success,
    string Message,
    WriteOffOutcome Outcome = WriteOffOutcome.Ok,
    int? WriteOffId = null,
    decimal? OutstandingAfter = null);

/// <summary>
/// One still-open advance (invoice) for a shop, with its invoiced
/// amount, outstanding balance and age.
/// </summary>
public record OpenInvoiceDto(
    int LedgerEntryId,
    DateTime EntryDate,
    decimal InvoicedAmount,
    decimal Outstanding,
    int AgeDays,
    int? DeliveryId,
    string? BillNumber,
    string? OrderNumber,
    string? Notes);

/// <summary>
/// A unilateral credit or debit adjustment (e.g., return, fee).
/// Positive SignedAmount is a debit (increases receivable);
/// negative is a credit (reduces receivable).
/// </summary>
public record PostAdjustmentRequest(
    int ShopId,
    decimal SignedAmount,
    string? Notes);
