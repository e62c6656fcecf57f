/*
 * Immutable record shapes for the delivery board: one row type that joins delivery, shop, staff,
 * vehicle and money totals, and three request types for creating, assigning and batch-scheduling
 * deliveries.
 */
using SalesPortal.Core.Enums;
namespace SalesPortal.Core.Interfaces;
/// <summary>Delivery-board row.</summary>
public record DeliveryBoardItemDto(
    int DeliveryId,
    int FieldOrderId,
    int? ShopId,
    DateTime ScheduledDate,
    DeliveryStatus Status,
    string? ShopName,
    string? ShopPhone,
    string? BillNumber,
    string? DeliveryPersonName,
    string? VehicleRegistration,
    decimal AmountDue,
    decimal AmountCollected,
    decimal OfficeCollected,
    decimal ReturnedAmount,
    int PendingReturnCount,
    string? FailureReason);
/// <summary>
/// Targets a single field order; the delivery person and vehicle may be left null.
/// </summary>
public record CreateDeliveryRequest(
    int FieldOrderId,
    int? DeliveryPersonUserId,
    int? VehicleId,
    DateTime ScheduledDate,
    string? BillNumber);
/// <summary>
/// Every field is nullable, and Note defaults to null when omitted.
/// </summary>
public record AssignDeliveryRequest(
    int? DeliveryPersonUserId,
    int? VehicleId,
    DateTime? ScheduledDate,
    string? Note = null);
/// <summary>
/// One date, person and vehicle shared by every listed field order.
/// </summary>
public record ScheduleDeliveriesRequest(
    IReadOnlyList<int> FieldOrderIds,
    DateTime ScheduledDate,
    int? DeliveryPersonUserId,
    int? VehicleId,
    string? Note);
