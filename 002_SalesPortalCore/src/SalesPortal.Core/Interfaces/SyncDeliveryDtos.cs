/*
 * Immutable positional records describing a delivery, its sale lines, return lines and return
 * reasons.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// The trailing three values default to null, so callers may omit them.
/// </summary>
public record SyncDeliveryLineDto(
    string ProductName, string Sku,
    decimal Quantity, decimal LineTotal,
    int? FieldOrderItemId = null,
    int? ProductId = null,
    string? VariantLabel = null);

public record SyncDeliveryReturnLineDto(
    int FieldOrderItemId,
    decimal Quantity,
    int ReturnReasonId,
    bool IsResaleable);

public record SyncReturnReasonDto(int Id, string Name, bool IsResaleableByDefault);

/// <summary>
/// Record equality compares Lines by reference, so deliveries holding equal but separate line lists
/// are unequal.
/// </summary>
public record SyncDeliveryDto(
    int Id,
    DateTime ScheduledDate,
    DeliveryStatus Status,
    int? ShopId,
    string? ShopName,
    string? ShopPhone,
    string? ShopAddress,
    double? ShopLatitude,
    double? ShopLongitude,
    string? BillNumber,
    string? OrderNumber,
    decimal AmountDue,
    decimal AmountCollected,
    string? VehicleRegistration,
    IReadOnlyList<SyncDeliveryLineDto> Lines);
