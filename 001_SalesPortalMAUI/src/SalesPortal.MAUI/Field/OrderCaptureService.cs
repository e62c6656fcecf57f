/*
 * Records field-sales actions (orders, no-sale visits and shop location anchoring) after checking
 * the device's position against a shop geofence, then hands each payload to the capture sender.
 * The geofence radius comes from settled reference data, and a FieldOfflineException there becomes
 * a message instead of a radius. Device fixes come from one static routine. It checks or requests
 * permission, tries a best-accuracy reading, then a medium-accuracy reading, then optionally a
 * recent last-known location. The capture methods ask the sender for a block reason before taking
 * a location. Each builds its DTO with a fresh Guid and UTC time and returns the sender's
 * CaptureResult beside a GeofenceCheck.
 */
using SalesPortal.Core.Enums;
using SalesPortal.Core.Geo;
using SalesPortal.Core.Interfaces;
using Microsoft.Maui.Devices.Sensors;

namespace SalesPortal.MAUI.Field;

public class OrderCaptureService : IOrderCaptureService
{
    private IReferenceData referenceData;
    private ICaptureSender captureSender;
    /// <summary>
    /// Lower bound on the accuracy allowed when anchoring a shop: a fix is rejected only if its
    /// accuracy exceeds both this and the radius, so with a 50 m radius the limit is 100 m and with
    /// a 250 m radius it is 250 m.
    /// </summary>
    private const double MinAnchorAccuracyMetres = 100d;

    public OrderCaptureService(IReferenceData reference, ICaptureSender sender)
    {
        this.referenceData = reference;
        this.captureSender = sender;
    }

    /// <summary>
    /// Returns either (radius, null) or (0, offline message); callers tell the cases apart by
    /// testing the second item for null.
    /// </summary>
    private async Task<(int, string)> RadiusAsync(CancellationToken ct)
    {
        try
        {
            var reference = await this.referenceData.GetAsync(IReferenceData.Settled, ct);
            return (reference.Settings.OrderGeofenceRadiusMetres, null);
        }
        catch (FieldOfflineException ex)
        {
            return (0, ex.Message);
        }
    }

    public async Task<GeofenceCheck> CheckGeofenceAsync(double? shopLatitude, double? shopLongitude,
        CancellationToken ct = default)
    {
        var (radius, unavailable) = await this.RadiusAsync(ct);
        if (unavailable != null)
        {
            return new GeofenceCheck(GeofenceResult.LocationUnavailable, null, 0, null, null, null,
                unavailable);
        }

        // A shop without coordinates is reported before any device query, so no permission prompt
        // is shown for it.
        if (!shopLatitude.HasValue || !shopLongitude.HasValue)
        {
            return new GeofenceCheck(GeofenceResult.ShopHasNoLocation, null, radius, null, null, null);
        }

        var (fix, location) = await TryGetCurrentFixAsync(TimeSpan.FromMinutes(1), ct);
        if (location == null)
        {
            // The result from TryGetCurrentFixAsync carries the reason, such as PermissionDenied,
            // LocationServicesOff or LocationUnavailable.
            return new GeofenceCheck(fix, null, radius, null, null, null);
        }

        double distance = GeoMath.DistanceMetres(location.Latitude, location.Longitude,
            shopLatitude.Value, shopLongitude.Value);
        // The fix's reported uncertainty is subtracted, capped at the radius and taken as 0 when
        // absent. With radius 100 and distance 180, an accuracy of 90 gives 90 and is Ok. An
        // accuracy of 500 is capped to 100, giving 80, which is Ok. A distance of 250 gives 150,
        // which is Outside. So a fix is never accepted beyond twice the radius.
        double accuracyAllowance = Math.Min(location.Accuracy ?? 0, radius);
        return new GeofenceCheck(distance - accuracyAllowance <= radius ? GeofenceResult.Ok : GeofenceResult.OutsideGeofence,
            distance, radius, location.Latitude, location.Longitude, location.Accuracy, null);
    }

    /// <summary>
    /// A maxLastKnownAge of zero or less turns off the last-known fallback, so only live readings
    /// count.
    /// </summary>
    internal static async Task<(GeofenceResult Result, Location? Location)> TryGetCurrentFixAsync(
        TimeSpan maxLastKnownAge, CancellationToken ct)
    {
        try
        {
            // The current status is checked first so the user is prompted only when permission is
            // not yet granted.
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }

            if (status != PermissionStatus.Granted)
            {
                return (GeofenceResult.PermissionDenied, null);
            }

            // Each ?? step runs only when the one before returned null, so up to 8 s plus 12 s of
            // live attempts pass before the cached location is tried.
            var fix = await RequestFixAsync(GeolocationAccuracy.Best, TimeSpan.FromSeconds(8), ct)
                      ?? await RequestFixAsync(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(12), ct)
                      ?? await RecentLastKnownAsync(maxLastKnownAge);
            return fix is null
                ? (GeofenceResult.LocationUnavailable, null)
                : (GeofenceResult.Ok, fix);
        }
        catch (FeatureNotEnabledException)
        {
            return (GeofenceResult.LocationServicesOff, null);
        }
        catch (PermissionException)
        {
            return (GeofenceResult.PermissionDenied, null);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Only a cancellation the caller asked for is rethrown; any other cancellation reaches
            // the catch-all below and reads as LocationUnavailable.
            throw;
        }
        catch
        {
            return (GeofenceResult.LocationUnavailable, null);
        }
    }

    private static async Task<Location?> RequestFixAsync(GeolocationAccuracy accuracy, TimeSpan timeout,
        CancellationToken ct)
    {
        // A request timeout shows up as TaskCanceledException while ct is not cancelled and
        // becomes null, so the next step in the fallback chain runs; caller cancellation still
        // propagates.
        try
        {
            return await Geolocation.Default.GetLocationAsync(new GeolocationRequest(accuracy, timeout), ct);
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            return null;
        }
    }

    private static async Task<Location?> RecentLastKnownAsync(TimeSpan maxAge)
    {
        if (maxAge <= TimeSpan.Zero)
        {
            return null;
        }

        var fix = await Geolocation.Default.GetLastKnownLocationAsync();
        // Duration() takes the absolute gap, so a timestamp ahead of the clock is judged by its
        // distance from now as well.
        return fix is not null &&
               (DateTimeOffset.UtcNow - fix.Timestamp).Duration() <= maxAge ? fix : null;
    }

    public async Task<(bool Captured, GeofenceCheck Check, double? Latitude, double? Longitude,
            CaptureResult Dispatch)>
        CaptureShopLocationAsync(int shopId, string shopNameForSummary, CancellationToken ct = default)
    {
        var (radius, unavailable) = await this.RadiusAsync(ct);
        string? blocked = this.captureSender.BlockedReason();
        if (blocked != null)
        {
            return (false, new GeofenceCheck(GeofenceResult.PermissionDenied, null, radius, null, null, null),
                null, null, new CaptureResult(CaptureDispatch.NotSent, blocked));
        }

        // Anchoring accepts only a live fix, never a cached last-known one.
        var (fix, location) = await TryGetCurrentFixAsync(TimeSpan.Zero, ct);
        if (location == null)
        {
            var check = new GeofenceCheck(fix, null, radius, null, null, null);
            return (false, check, null, null, new CaptureResult(CaptureDispatch.NotSent, check.Message));
        }

        // A fix without a reported accuracy passes this test.
        if (location.Accuracy is { } accuracy &&
            accuracy > Math.Max(radius, MinAnchorAccuracyMetres))
        {
            var check = new GeofenceCheck(GeofenceResult.LocationTooImprecise, null, radius,
                null, null, accuracy);
            return (false, check, null, null, new CaptureResult(CaptureDispatch.NotSent, check.Message));
        }

        // A shopId of 0 sends nothing and falls through to the ShopHasNoLocation result below.
        CaptureResult? dispatch = shopId != 0
            ? await AnchorKnownShopAsync(shopId, location, ct)
            : null;
        if (dispatch == null)
        {
            var check = new GeofenceCheck(GeofenceResult.ShopHasNoLocation, null, radius, null, null,
                null);
            return (false, check, null, null, new CaptureResult(CaptureDispatch.NotSent, check.Message));
        }

        // When the sender's result is not safe, its own CaptureResult is returned so its message
        // reaches the caller.
        if (!dispatch.IsSafe)
        {
            return (false,
                new GeofenceCheck(GeofenceResult.ShopHasNoLocation, null, radius, null, null, null),
                null, null, dispatch);
        }

        // Distance is 0 because the shop's location is now the fix itself.
        var success = new GeofenceCheck(GeofenceResult.Ok, 0d, radius, location.Latitude,
            location.Longitude, location.Accuracy);
        return (true, success, location.Latitude, location.Longitude, dispatch);
    }

    public async Task<(bool Logged, GeofenceCheck Check, CaptureResult Dispatch)> LogNoSaleAsync(
        int shopId, double? shopLatitude, double? shopLongitude, VisitNoSaleReason reason, string? note,
        CancellationToken ct = default)
    {
        // The offline message is discarded here; if settings are unavailable the radius is 0,
        // while CheckGeofenceAsync still returns LocationUnavailable.
        var (radius, _) = await this.RadiusAsync(ct);
        string? blocked = this.captureSender.BlockedReason();
        if (blocked != null)
        {
            return (false,
                new GeofenceCheck(GeofenceResult.PermissionDenied, null, radius, null, null, null),
                new CaptureResult(CaptureDispatch.NotSent, blocked));
        }

        var check = await CheckGeofenceAsync(shopLatitude, shopLongitude, ct);
        // A shop without coordinates does not stop a no-sale log; its position is then taken from
        // a separate fix below.
        if (!check.CanCapture && check.Result != GeofenceResult.ShopHasNoLocation)
        {
            return (false, check, new CaptureResult(CaptureDispatch.NotSent, check.Message));
        }

        double latitude;
        double longitude;
        // Coordinates from the geofence check are reused when present, which avoids a second
        // location request.
        if (check.Latitude is { } lat && check.Longitude is { } lng)
        {
            latitude = lat;
            longitude = lng;
        }
        else
        {
            var (fix, location) = await TryGetCurrentFixAsync(TimeSpan.FromMinutes(1), ct);
            if (location == null)
            {
                var unavailable = new GeofenceCheck(fix, null, radius, null, null, null);
                return (false, unavailable, new CaptureResult(CaptureDispatch.NotSent, unavailable.Message));
            }

            latitude = location.Latitude;
            longitude = location.Longitude;
        }

        var received = DateTime.UtcNow;
        // AccuracyMetres is null when the coordinates came from the fallback fix, because a
        // ShopHasNoLocation check holds no accuracy.
        var dispatch = await this.captureSender.SendVisitAsync(new SyncVisitDto(Guid.NewGuid(), shopId, latitude,
            longitude, check.AccuracyMetres, reason, note, received), "the visit", ct);
        return (dispatch.IsSafe, check, dispatch);
    }

    private Task<CaptureResult> AnchorKnownShopAsync(int shopId, Location location, CancellationToken ct)
        => this.captureSender.SendShopLocationAsync(
            new SyncShopLocationDto(Guid.NewGuid(), shopId, location.Latitude, location.Longitude,
                DateTime.UtcNow),
            "the shop's location", ct);

    public async Task<List<CachedMandatorySku>> GetUnmetMandatorySkusAsync(string shopCategory, int? routeId,
        IEnumerable<int> productIdsOnOrder)
    {
        // A set gives constant-time membership tests, and duplicate product ids collapse.
        var onOrder = productIdsOnOrder.ToHashSet();
        IReadOnlyList<CachedMandatorySku> mandatory;
        try
        {
            var reference = await this.referenceData.GetAsync(IReferenceData.Settled);
            mandatory = reference.MandatorySkus.ToList();
        }
        catch (FieldOfflineException)
        {
            // When offline, an empty list is returned rather than an exception.
            return new List<CachedMandatorySku>();
        }

        return mandatory.Where(m => !onOrder.Contains(m.ProductId)
                                    && MandatoryRuleMatches(m, shopCategory, routeId)).ToList();
    }

    internal static bool MandatoryRuleMatches(CachedMandatorySku m, string category, int? routeId)
    {
        // Category rules compare case-insensitively. Route rules compare the stored text with
        // routeId.ToString(), so "07" does not match route 7, and a null routeId matches no route
        // rule. Unknown AppliesTo values match nothing.
        return (RuleAppliesTo)m.AppliesTo switch
        {
            RuleAppliesTo.AllShops => true,
            RuleAppliesTo.Category => string.Equals(m.AppliesToValue, category,
                StringComparison.OrdinalIgnoreCase),
            RuleAppliesTo.Route => routeId.HasValue && m.AppliesToValue == routeId.Value.ToString(),
            _ => false,
        };
    }

    public async Task<(bool Captured, GeofenceCheck Check, Guid? ClientRefId, CaptureResult Dispatch)>
        CaptureOrderAsync(int? shopId, Guid? shopClientRefId, double? shopLatitude, double? shopLongitude,
            IReadOnlyList<SyncOrderItemDto> items, DateTime? deliveryDate, string? notes, bool isGstApplicable,
            string shopNameForSummary, CancellationToken ct = default, bool bypassGeofence = false)
    {
        string? blocked = this.captureSender.BlockedReason();
        if (blocked != null)
        {
            // No location has been taken yet, so the check carries Ok with radius 0 and no
            // coordinates.
            return (false, new GeofenceCheck(GeofenceResult.Ok, null, 0, null, null, null), null,
                new CaptureResult(CaptureDispatch.NotSent, blocked));
        }

        var check = await this.CheckGeofenceAsync(shopLatitude, shopLongitude, ct);
        // With bypassGeofence the order proceeds despite a failed check, and its Latitude and
        // Longitude are then whatever the check holds, possibly null.
        if (!bypassGeofence && !check.CanCapture)
        {
            return (false, check, null, new CaptureResult(CaptureDispatch.NotSent, check.Message));
        }

        // The empty-order test comes after the geofence check, so a location request can happen
        // even for an order with no lines.
        if (items.Count == 0)
        {
            return (false, check, null, new CaptureResult(CaptureDispatch.NotSent, "The order has no lines."));
        }

        // The client reference is returned after sending, whatever the sender's result, letting
        // the caller relate the result to this order.
        var clientRefId = Guid.NewGuid();
        var capturedAt = DateTime.UtcNow;

        var order = new SyncOrderDto(ClientRefId: clientRefId, ShopId: shopId,
            ShopClientRefId: shopClientRefId, CapturedAt: capturedAt, Latitude: check.Latitude,
            Longitude: check.Longitude, DeliveryDate: deliveryDate, Notes: notes,
            IsGstApplicable: isGstApplicable, Items: items);
        var dispatch = await this.captureSender.SendOrderAsync(order, "the order", ct);

        // Captured mirrors dispatch.IsSafe rather than whether the sender accepted the order
        // outright.
        return (dispatch.IsSafe, check, clientRefId, dispatch);
    }
}
