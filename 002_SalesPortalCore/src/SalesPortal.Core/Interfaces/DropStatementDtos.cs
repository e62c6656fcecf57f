using System;
using System.Collections.Generic;
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// One completed delivery serving as the "drop statement", the delivery man's record of a single
/// drop. A drop may carry several returns, so the money rolls up across them.
/// </summary>
public record CompletedDropDetailDto(
    int DeliveryId,
    int FieldOrderId,
    int? ShopId,
    string ShopName,
    string? ShopAddress,
    string? BillNumber,
    string OrderNumber,
    DeliveryStatus Status,
    DateTime? DeliveredAt,
    /// <summary>The full face value of the order, what this drop billed the shop.</summary>
    decimal OrderTotal,
    /// <summary>What the shop returned on this drop (its value).</summary>
    decimal ReturnedValue,
    /// <summary>What the shop owed before cash was collected.</summary>
    decimal Billed,
    /// <summary>What this delivery man collected in cash from the shop on this drop.</summary>
    decimal Collected,
    /// <summary>
    /// Part of the shop's amount pending settlement. Positive = credit extended to the
    /// shop on this drop. Negative = advance.
    /// </summary>
    decimal CreditBooked,
    /// <summary>
    /// Part of the amount collected by office staff directly against the live customer balance.
    /// </summary>
    decimal OfficeCollected,
    /// <summary>Value of the returns credited on this drop.</summary>
    decimal CreditedReturns,
    /// <summary>
    /// Remaining amount the shop owes for the order, server-computed so every UI agrees.
    /// </summary>
    decimal StillOwed,
    /// <summary>The operative return's statement status. Null when the order has no returns.</summary>
    ReturnStatus? ReturnsStatus,
    /// <summary>
    /// Whether the drop's collection may still be corrected (server-computed).
    /// </summary>
    bool CanCorrect,
    /// <summary>Why CanCorrect is false, for the button's explanation. Null when correctable.</summary>
    string? CannotCorrectReason,
    /// The drop's lines.
    IReadOnlyList<DropLineDto>? Lines,
    /// The payments recorded on this drop.
    IReadOnlyList<DropPaymentDto>? Payments,
    /// Optional delivery person name.
    string? DeliveryPersonName = null);

/// <summary>
/// A corrected count of one shop's delivery returns. The payments are the complete set for the drop.
/// </summary>
public record CorrectDropRequest(
    IReadOnlyList<SyncDeliveryReturnLineDto> ReturnedLines,
    IReadOnlyList<DropPaymentDto> Payments,
    string? Reason);

/// <summary>Result of re-counting a drop's returns. Changed=false means nothing differed from the recorded count.</summary>
public record CorrectDropResultDto(bool Changed, string Message, decimal Billed, decimal Collected, decimal StillOwed);
