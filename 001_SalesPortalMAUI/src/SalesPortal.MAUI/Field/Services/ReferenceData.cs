using System.Text.Json;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.Field;

/// <summary>
/// The read-only company data the app holds in memory. This class shrinks the server's answer into the cached shapes the pages read. </summary>
public class ReferenceData : IReferenceData
{
    private readonly IApiService _api;
    private readonly IAuthStateService _auth;
    private const string ReferenceEndpoint = "field/sync/reference";

    public ReferenceData(IApiService api, IAuthStateService auth)
    {
        _api = api;
        _auth = auth;
    }

    // One server round-trip at a time; the held copy is read outside it.
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Replaced as a whole, never changed in place. Held copies it to a local so a concurrent
    /// Invalidate cannot null it between the check and the return.
    /// </summary>
    private Reference? _held;

    /// <summary>
    /// Takes no lock. The next GetAsync, whatever its maxAge, goes to the server.
    /// </summary>
    public void Invalidate() => _held = null;

    public async Task<Reference> GetAsync(TimeSpan maxAge, CancellationToken ct = default)
    {
        // The common case, and the one that must stay free.
        if (Held(maxAge) is { } earlier) return earlier;

        // The token only cancels waiting for the gate; the GET itself is made without it.
        await _gate.WaitAsync(ct);
        try
        {
            // Someone ahead of us may have finished the same call while we were waiting — use that.
            if (Held(maxAge) is { } nowHeld) return nowHeld;

            // No internet: do not even try, rather than ending with a timeout. Messages are written for the person holding the phone, who cannot fix anything by reading the code.
            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
                throw new FieldOfflineException(
                    "This phone has no internet connection. Connect to mobile data or Wi-Fi and pull down to try again.");

            // Not signed in. check here so the answer is "sign in".
            if (!await _auth.IsAuthenticatedAsync())
                throw new FieldOfflineException(
                    "You are signed out. Sign in again to continue.");

            SyncReferenceDataDto? data;
            try
            {
                // Every failure is rewrapped as FieldOfflineException, so callers such as
                // App.WarmAsync need to catch only that one type.
                data = await _api.GetAsync<SyncReferenceDataDto>(ReferenceEndpoint);
            }
            catch (Exception ex)
            {
                // A connection failure, gateway error, bad status, or the request took too long.
                throw new FieldOfflineException(ServerFailure.Describe(ex,
                    "while loading your shops, products and deliveries"));
            }

            if (data is null)
                throw new FieldOfflineException(
                    "The server sent nothing back. Try again in a moment.");

            // Only a successful fetch replaces _held. A failed one leaves the earlier copy, which
            // a later caller with a larger maxAge can still be given.
            _held = Build(data);
            return _held;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>The held company record, if it is still fresh enough for this caller. `maxAge` of zero refuses everything — every call asks the server — because "still fresh" has to be stated, not assumed.</summary>
    private Reference? Held(TimeSpan maxAge)
    {
        var held = _held;
        // Example: with maxAge at 5 minutes, a copy fetched 6 minutes ago returns null and forces
        // a fetch; one fetched 4 minutes ago is returned as is.
        if (held is null || maxAge <= TimeSpan.Zero || DateTime.UtcNow - held.FetchedAt > maxAge)
            return null;
        return held;
    }

    private static Reference Build(SyncReferenceDataDto data)
    {
        // Prices, attributes, variants and delivery lines are stored as JSON text using the
        // options below. Null variants are written as an empty array.
        var products = data.Products.Select(p => new CachedProduct
        {
            Id = p.Id, Name = p.Name, Description = p.Description, Sku = p.Sku, HsnCode = p.HsnCode,
            Unit = p.Unit, Mrp = p.Mrp, SellingPrice = p.SellingPrice,
            DefaultDiscountPercent = p.DefaultDiscountPercent,
            GstRatePercent = p.GstRatePercent, IsGstApplicable = p.IsGstApplicable,
            CasePackSize = p.CasePackSize, ImageUrl = p.ImageUrl,
            PricesJson = JsonSerializer.Serialize(p.Prices, Json),
            AttributesJson = JsonSerializer.Serialize(p.Attributes, Json),
            VariantsJson = JsonSerializer.Serialize(p.Variants ?? Array.Empty<SyncProductVariantDto>(), Json)
        }).ToList();

        var mandatory = data.MandatorySkus.Select(m => new CachedMandatorySku
        {
            ProductId = m.ProductId, ProductName = m.ProductName,
            MinQuantity = m.MinQuantity, Message = m.Message,
            Mode = (int)m.Mode, AppliesTo = (int)m.AppliesTo, AppliesToValue = m.AppliesToValue
        }).ToList();

        var offers = data.Offers.Select(o => new CachedOffer
        {
            Id = o.Id, Title = o.Title, Description = o.Description, Price = o.Price,
            ImageUrl = o.ImageUrl, ValidUntil = o.ValidUntil
        }).ToList();

        var routes = data.Routes.Select(r => new CachedRoute
        {
            Id = r.Id, Name = r.Name, Code = r.Code,
            DaysCsv = string.Join(",", r.Days.Select(d => (int)d))
        }).ToList();

        // A shop on two routes appears twice, once under each RouteId.
        var routeShops = data.Routes.SelectMany(r =>
            r.Shops.Select(s => new CachedRouteShop
            {
                RouteId = r.Id, ShopId = s.Id, ShopName = s.ShopName, OwnerName = s.OwnerName,
                Phone = s.Phone, Category = s.Category, Address = s.Address,
                Latitude = s.Latitude, Longitude = s.Longitude, SortOrder = s.SortOrder,
                Outstanding = s.Outstanding, CreditLimit = s.CreditLimit,
                OutstandingAsOf = data.ServerTimeUtc
            })).ToList();

        // Shops and ReturnReasons may be missing from the answer and are then treated as empty;
        // the other lists are read as always present.
        var shops = (data.Shops ?? Array.Empty<SyncShopSummaryDto>()).Select(s => new CachedShop
        {
            ShopId = s.Id, ShopName = s.ShopName, OwnerName = s.OwnerName, Phone = s.Phone,
            Category = s.Category, Address = s.Address, Latitude = s.Latitude,
            Longitude = s.Longitude, Outstanding = s.Outstanding, CreditLimit = s.CreditLimit,
            OutstandingAsOf = data.ServerTimeUtc
        }).ToList();

        var deliveries = data.Deliveries.Select(d => new CachedDelivery
        {
            Id = d.Id, ScheduledDate = d.ScheduledDate, Status = (int)d.Status,
            ShopId = d.ShopId, ShopName = d.ShopName, ShopPhone = d.ShopPhone,
            ShopAddress = d.ShopAddress, ShopLatitude = d.ShopLatitude, ShopLongitude = d.ShopLongitude,
            BillNumber = d.BillNumber, OrderNumber = d.OrderNumber,
            AmountDue = d.AmountDue, AmountCollected = d.AmountCollected,
            VehicleRegistration = d.VehicleRegistration,
            LinesJson = JsonSerializer.Serialize(d.Lines, Json)
        }).ToList();

        var returnReasons = (data.ReturnReasons ?? Array.Empty<SyncReturnReasonDto>()).Select(r => new CachedReturnReason
        {
            Id = r.Id, Name = r.Name, IsResaleableByDefault = r.IsResaleableByDefault
        }).ToList();

        return new Reference
        {
            Products = products,
            MandatorySkus = mandatory,
            Offers = offers,
            Routes = routes,
            RouteShops = routeShops,
            Shops = shops,
            Deliveries = deliveries,
            ReturnReasons = returnReasons,
            Settings = new CachedSettings
            {
                OrderGeofenceRadiusMetres = data.Settings.OrderGeofenceRadiusMetres,
                PingIntervalSeconds = data.Settings.PingIntervalSeconds,
                TrackingEnabled = data.Settings.TrackingEnabled,
                UpiVpa = data.Payment?.UpiVpa,
                PayeeName = data.Payment?.PayeeName,
                IsUpiEnabled = data.Payment?.IsUpiEnabled ?? false
            }
        };
    }

    /// <summary>
    /// Reads property names case-insensitively and writes them in camelCase.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
}
