using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record ReturnNoteDto(
    int Id,
    int ShopId, string ShopName,
    int? DeliveryId,
    string? BillNumber, int? FieldOrderId, string? OrderNumber,
    string? ShopPhone,
    ReturnReason? Reason,   // null when details not yet entered
    ReturnStatus Status,
    decimal TotalAmount,
    DateTime ReturnedAt,
    string? Notes,
    string? ApprovedByName,
    DateTime? ApprovedAt,
    string? RejectionReason,
    IReadOnlyList<ReturnLineDto> Items,
    /// <summary>Display name of the reason — non-null once details are confirmed.</summary>
    string? ReasonName = null,
    /// <summary>True when this pending note was auto-created by the delivery flow with no details yet.</summary>
    bool RaisedAtDelivery = false);

public record RejectReturnRequest(string Reason);

/// <summary>Describes what the accountant changed when completing a door return.</summary>
public record DoorReturnChange(
    decimal OldTotal,
    decimal NewTotal,
    IReadOnlyList<string> Changes);  // human-readable change descriptions
