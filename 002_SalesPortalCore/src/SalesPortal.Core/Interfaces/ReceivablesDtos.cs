using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// A shop's running statement: outstanding balance, an ageing bucket view
/// and the ledger lines.
/// </summary>
public record ShopStatementDto(
    int ShopId,
    string ShopName,
    decimal Outstanding,
    AgeingBucketsDto Ageing,
    IReadOnlyList<ShopLedgerLineDto> Lines);

/// <summary>
/// One group of an outstanding roll-up with its ageing spread.
/// </summary>
public record OutstandingGroupDto(
    string GroupKey,
    string GroupName,
    int ShopCount,
    decimal Outstanding,
    AgeingBucketsDto Ageing);

/// <summary>
/// Record a shop payment. <see cref="DeliveryId"/> is optional.
/// </summary>
public record RecordShopPaymentRequest(
    int ShopId,
    PaymentMode Mode,
    decimal Amount,
    DateTime? ReceivedAt,
    string? ReferenceNumber,
    int? DeliveryId,
    string? Notes);

/// <summary>Void a shop payment.</summary>
public record VoidShopPaymentRequest(string Reason);
