/*
 * Immutable records describe synced data: delivery updates with payments and optional returned
 * lines, location pings, and returns with their lines.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// ReturnedLines and ReturnClientRefId default to null, so callers may omit them.
/// </summary>
public record SyncDeliveryUpdateDto(
    int DeliveryId,
    DeliveryStatus Status,
    DateTime? DeliveredAt,
    double? Latitude,
    double? Longitude,
    string? FailureReason,
    IReadOnlyList<SyncDeliveryPaymentDto> Payments,
    IReadOnlyList<SyncDeliveryReturnLineDto>? ReturnedLines = null,
    Guid? ReturnClientRefId = null);

public record SyncPingDto(
    double Latitude,
    double Longitude,
    double? AccuracyMetres,
    DateTime RecordedAt,
    int? BatteryPercent);

/// <summary>
/// Reason is nullable per line, while SyncReturnDto always carries one.
/// </summary>
public record SyncReturnLineDto(
    int? ProductId,
    string? Sku,
    string? ProductName,
    decimal Quantity,
    decimal UnitPrice,
    ReturnReason? Reason,
    bool IsResaleable);

public record SyncReturnDto(
    Guid ClientRefId,
    int ShopId,
    int? DeliveryId,
    ReturnReason Reason,
    DateTime ReturnedAt,
    string? Notes,
    IReadOnlyList<SyncReturnLineDto> Items);
