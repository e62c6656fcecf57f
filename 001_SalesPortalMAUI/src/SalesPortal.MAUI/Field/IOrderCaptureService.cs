using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;

namespace SalesPortal.MAUI.Field;

/// <summary>
/// Orchestrates taking an order in the field: checks GPS geofencing, saves the order locally,
/// tries to push it and logs the visit.
/// </summary>
public interface IOrderCaptureService
{
    /// <summary>Resolve current GPS position and determine whether the rep is
    /// within the shop's geofence radius.</summary>
    Task<GeofenceCheck> CheckGeofenceAsync(double? shopLatitude, double? shopLongitude, CancellationToken ct = default);

    /// <summary>Resolve the mandatory SKUs for the shop's category and route that are missing
    /// from the supplied order product ids.</summary>
    Task<List<CachedMandatorySku>> GetUnmetMandatorySkusAsync(string? shopCategory, int? routeId, IEnumerable<int> productIdsOnOrder);

    /// <summary>Save the order locally, then attempt to push it.  Returns the local id on success.
    /// Pass bypassGeofence=true only after the rep explicitly overrode the geofence warning.</summary>
    Task<(bool Captured, GeofenceCheck Check, Guid? ClientRefId, CaptureResult Dispatch)> CaptureOrderAsync(
        int? shopId,
        Guid? shopClientRefId,
        double? shopLatitude,
        double? shopLongitude,
        IReadOnlyList<SyncOrderItemDto> items,
        DateTime? deliveryDate,
        string? notes,
        bool isGstApplicable,
        string? shopNameForSummary,
        CancellationToken ct = default,
        bool bypassGeofence = false);

    /// <summary>
    /// Capture a shop's GPS location, geofence-checked against the shop's coordinates.
    /// Does not save an order.
    /// </summary>
    Task<(bool Captured, GeofenceCheck Check, double? Latitude, double? Longitude, CaptureResult Dispatch)> CaptureShopLocationAsync(
        int shopId, string? shopNameForSummary, CancellationToken ct = default);

    /// <summary>
    /// Log a visit that ended without an order, with the reason and an optional short note.
    /// </summary>
    Task<(bool Logged, GeofenceCheck Check, CaptureResult Dispatch)> LogNoSaleAsync(
        int shopId, double? shopLatitude, double? shopLongitude,
        VisitNoSaleReason reason, string? note, CancellationToken ct = default);
}
