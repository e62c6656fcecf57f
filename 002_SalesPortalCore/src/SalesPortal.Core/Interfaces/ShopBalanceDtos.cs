/*
 * Records that carry shop balances: ShopBalanceDto holds a shop's outstanding amount and
 * credit-limit state, with an AgeingBucketsDto splitting that debt into age bands.
 * ShopLedgerLineDto is one ledger entry carrying its running balance.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record AgeingBucketsDto(
    decimal Current,
    decimal Days31To60,
    decimal Days61To90,
    decimal Over90);

public record ShopBalanceDto(
    int ShopId,
    string ShopName,
    string OwnerName,
    string? Phone,
    decimal Outstanding,
    decimal? CreditLimit,
    bool IsOverCreditLimit,
    DateTime? OldestUnpaidDate,
    AgeingBucketsDto Ageing);

public record ShopLedgerLineDto(
    int Id,
    DateTime EntryDate,
    LedgerEntryType EntryType,
    decimal Amount,
    decimal RunningBalance,
    LedgerReferenceType ReferenceType,
    int? ReferenceId,
    string? Notes);
