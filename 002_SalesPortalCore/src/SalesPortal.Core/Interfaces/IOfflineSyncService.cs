using SalesPortal.Core.DTOs;
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Handles offline batch sync operations for shops and orders.
/// </summary>
public interface IOfflineSyncService
{
    /// <summary>
    /// Process a batch of shops and orders for a sales user.
    /// </summary>
    Task<OfflineSyncResultDto> ProcessBatchAsync(
        int salesUserId,
        IReadOnlyList<SyncShopDto>? shops,
        IReadOnlyList<SyncOrderDto>? orders,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// An order names its shop either by server ShopId or by ShopClientRefId matching a
/// SyncShopDto.ClientRefId; both are nullable.
/// </summary>
public record SyncOrderDto(
    Guid ClientRefId,
    int? ShopId,
    Guid? ShopClientRefId,
    DateTime CapturedAt,
    double? Latitude,
    double? Longitude,
    DateTime? DeliveryDate,
    string? Notes,
    bool IsGstApplicable,
    IReadOnlyList<SyncOrderItemDto> Items
);

/// <summary>
/// ClientRefId is the key that orders refer to through ShopClientRefId.
/// </summary>
public record SyncShopDto(
    Guid ClientRefId,
    string ShopName,
    string? OwnerName,
    string? Phone,
    string Category,
    string? City,
    string? Address,
    double? Latitude,
    double? Longitude,
    DateTime CapturedAt
);

/// <summary>
/// Amount is decimal so currency sums stay exact.
/// </summary>
public record SyncDeliveryPaymentDto(
    Guid ClientRefId,
    PaymentMode Mode,
    decimal Amount,
    string? ReferenceNumber,
    DateTime CollectedAt
);
