/*
 * Immutable records for a client's sync push: a request bundling lists of orders, shops,
 * deliveries and pings, plus optional returns, shop locations and visits, and a per-item result
 * matched back by ClientRefId.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record SyncShopLocationDto(
    Guid ClientRefId,
    int ShopId,
    double Latitude,
    double Longitude,
    DateTime CapturedAt);

public record SyncVisitDto(
    Guid ClientRefId,
    int ShopId,
    double Latitude,
    double Longitude,
    double? AccuracyMetres,
    VisitNoSaleReason Reason,
    string? Note,
    DateTime At);

/// <summary>
/// The last three lists default to null, so readers must treat null like an empty list.
/// </summary>
public record SyncPushRequest(
    IReadOnlyList<SyncOrderDto> Orders,
    IReadOnlyList<SyncShopDto> Shops,
    IReadOnlyList<SyncDeliveryUpdateDto> Deliveries,
    IReadOnlyList<SyncPingDto> Pings,
    IReadOnlyList<SyncReturnDto>? Returns = null,
    IReadOnlyList<SyncShopLocationDto>? ShopLocations = null,
    IReadOnlyList<SyncVisitDto>? Visits = null);

public record SyncItemResult(
    Guid ClientRefId,
    SyncOutcome Outcome,
    int? ServerId,
    string? Message);
