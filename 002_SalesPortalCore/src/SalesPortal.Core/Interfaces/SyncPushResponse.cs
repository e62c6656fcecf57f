/*
 * Reports the outcome of a sync push: a result for each item of each entity kind, the number of
 * accepted pings and the server's UTC time.
 */
namespace SalesPortal.Core.Interfaces;

/// <summary>
/// The last three lists default to null when they are not passed.
/// </summary>
public record SyncPushResponse(
    IReadOnlyList<SyncItemResult> Orders,
    IReadOnlyList<SyncItemResult> Shops,
    IReadOnlyList<SyncItemResult> Deliveries,
    int PingsAccepted,
    DateTime ServerTimeUtc,
    IReadOnlyList<SyncItemResult>? Returns = null,
    IReadOnlyList<SyncItemResult>? ShopLocations = null,
    IReadOnlyList<SyncItemResult>? Visits = null);
