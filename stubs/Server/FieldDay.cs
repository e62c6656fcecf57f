// Stand-in for the SalesPortal REST API: the field day's reference data and sync push, day check-in and location pings (contract E18-E19, E85-E87).
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Geo;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using static SalesPortal.Server.Input;

namespace SalesPortal.Server;

/// <summary>A call at a shop that ended without an order, and why. Core keeps no visit entity, so it sits here.</summary>
public sealed class FieldVisit : BaseEntity
{
    public int TenantId { get; set; }
    public int UserId { get; set; }
    public int ShopId { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double? AccuracyMetres { get; set; }
    /// <summary>How far the phone was from the shop's saved location; null when the shop has none.</summary>
    public double? DistanceMetres { get; set; }
    public VisitNoSaleReason Reason { get; set; }
    public string? Note { get; set; }
    public DateTime At { get; set; }
}

public sealed partial class Store
{
    /// <summary>Each person's working day, one row a day: in, then out, which closes it.</summary>
    public List<FieldDayCheckIn> DayCheckIns { get; } = [];
    /// <summary>Positions phones sent while tracking was on (E19 pings).</summary>
    public List<LocationPing> Pings { get; } = [];
    public List<FieldVisit> Visits { get; } = [];
    /// <summary>The UPI payee each tenant's QR codes pay; the demo tenant starts with one.</summary>
    public List<TenantPaymentConfig> PaymentConfigs { get; } =
        [new() { Id = 1, TenantId = 1, UpiVpa = "demodistributors@upi", PayeeName = "Demo Distributors", IsUpiEnabled = true }];
    /// <summary>What each pushed item made, by its kind and the phone's <c>clientRefId</c>: a resend is answered, not redone.</summary>
    public Dictionary<(string Kind, Guid ClientRefId), int?> Pushed { get; } = [];

    /// <summary>A person's check-in for one day, if they made one. Hold <see cref="Gate"/>.</summary>
    public FieldDayCheckIn? DayOf(int userId, DateTime workDate) =>
        DayCheckIns.FirstOrDefault(d => d.UserId == userId && d.WorkDate == workDate.Date);

    /// <summary>The deliveries given to a person (Deliveries.cs).</summary>
    public List<SyncDeliveryDto> DeliveriesFor(UserAccount user) => RoundOf(user);
}

public static class FieldDayApi
{
    public static void MapFieldDay(this IEndpointRouteBuilder api)
    {
        var signedIn = api.SignedIn();
        signedIn.MapGet("field/sync/reference", Reference);
        signedIn.MapPost("field/sync/push", Push);
        signedIn.MapGet("field/day", (DateTime date, HttpContext http, Store store) =>
        {
            lock (store.Gate)
                return Dto(store.DayOf(http.Me().User.Id, date), date);
        });
        signedIn.MapPost("field/day/checkin", CheckIn);
        signedIn.MapPost("field/day/checkout", CheckOut);
    }

    private static bool InWindow(DateTime? from, DateTime? to) =>
        (from is null || from.Value.Date <= Ist.Today) && (to is null || to.Value.Date >= Ist.Today);

    /// <summary>An approved shop that is open: the only kind an order can be taken at.</summary>
    private static bool Sellable(FieldShop s) => !s.IsDeleted && s.ClosedAt is null && s.ApprovalStatus == ShopApprovalStatus.Approved;

    private static SyncShopSummaryDto Summary(Store store, FieldShop s, int sortOrder) => new(s.Id, s.ShopName, s.OwnerName!,
        s.Phone!, s.Category, s.Address ?? s.City, s.Latitude, s.Longitude, sortOrder, store.OutstandingOf(s.Id), s.CreditLimit,
        s.ApprovalStatus, s.ApprovalNote);

    /// <summary>
    /// E18. Everything the phone works from for the day: the caller's active beats with their sellable shops in call
    /// order, every shop the caller can sell to, and the catalogue as it stands today (active products, prices and
    /// rules in their window, offers not expired, active return reasons).
    /// </summary>
    private static SyncReferenceDataDto Reference(HttpContext http, Store store)
    {
        var me = http.Me().User;
        var tenant = me.TenantId ?? 0;
        lock (store.Gate)
        {
            var settings = store.FieldSettingsOf(tenant);
            var payment = store.PaymentConfigs.FirstOrDefault(p => p.TenantId == tenant && !p.IsDeleted);
            var products = store.Products.Where(p => p.TenantId == tenant && !p.IsDeleted && p.IsActive).OrderBy(p => p.Name).ToList();
            var names = products.ToDictionary(p => p.Id, p => p.Name);
            var shops = store.Shops.Where(s => s.TenantId == tenant && Sellable(s)).ToList();
            return new SyncReferenceDataDto(
                new SyncSettingsDto(settings.OrderGeofenceRadiusMetres, settings.PingIntervalSeconds, settings.TrackingEnabled),
                payment is null ? null! : new SyncPaymentConfigDto(payment.UpiVpa, payment.PayeeName, payment.IsUpiEnabled),
                [.. products.Select(p => new SyncProductDto(p.Id, p.Name, p.Sku ?? "", p.Unit, p.Mrp, p.SellingPrice ?? p.Mrp,
                    p.DefaultDiscountPercent, p.GstRatePercent, p.IsGstApplicable, p.CasePackSize, p.ImageUrl, [],
                    [.. store.ProductPrices.Where(x => x.ProductId == p.Id && !x.IsDeleted && x.IsActive && InWindow(x.ValidFrom, x.ValidTo))
                        .OrderByDescending(x => x.Priority).Select(x => new SyncProductPriceDto(x.Scope, x.ScopeValue, x.SellingPrice, x.Priority))],
                    [.. store.ProductVariants.Where(v => v.ProductId == p.Id && !v.IsDeleted && v.IsActive).OrderBy(v => v.SortOrder)
                        .Select(v => new SyncProductVariantDto(v.Id, v.VariantLabel, v.Sku ?? "", v.Mrp, v.SellingPrice, v.CasePackSize, v.SortOrder, v.Unit))],
                    p.Description, p.HsnCode))],
                [.. store.MandatorySkus.Where(m => m.TenantId == tenant && !m.IsDeleted && m.IsActive && InWindow(m.ValidFrom, m.ValidTo)
                        && names.ContainsKey(m.ProductId))
                    .Select(m => new SyncMandatorySkuDto(m.ProductId, names[m.ProductId], m.MinQuantity, m.Message, m.Mode, m.AppliesTo, m.AppliesToValue))],
                [.. store.Offers.Where(o => o.TenantId == tenant && !o.IsDeleted && o.IsActive && InWindow(null, o.ValidUntil?.ToIst()))
                    .OrderBy(o => o.SortOrder).Select(o => new SyncOfferDto(o.Id, o.Title, o.Description, o.Price, o.ImageUrl, o.ValidUntil))],
                [.. store.Routes.Where(r => r.TenantId == tenant && !r.IsDeleted && r.IsActive && r.AssignedUserId == me.Id).OrderBy(r => r.Name)
                    .Select(r => new SyncRouteDto(r.Id, r.Name, r.Code, [.. r.Schedules.Select(d => d.DayOfWeek).Order()],
                        [.. r.Shops.OrderBy(x => x.SortOrder).Where(x => Sellable((FieldShop)x.Shop))
                            .Select(x => Summary(store, (FieldShop)x.Shop, x.SortOrder))]))],
                store.DeliveriesFor(me),
                DateTime.UtcNow,
                [.. shops.OrderBy(s => s.ShopName).Select(s => Summary(store, s, 0))],
                [.. store.ReturnReasonsOf(tenant).Where(r => r.IsActive).Select(r => new SyncReturnReasonDto(r.Id, r.Name, r.IsResaleableByDefault))]);
        }
    }

    /// <summary>
    /// One pushed item, taken once. A <c>clientRefId</c> already taken answers Duplicate with the id it made; a
    /// refused one may be sent again. Other areas' item kinds go through here too. Hold <see cref="Store.Gate"/>.
    /// </summary>
    public static List<SyncItemResult> Each<T>(Store store, string kind, IEnumerable<T>? items, Func<T, Guid> key, Func<T, SyncItemResult> take) =>
        [.. (items ?? []).Select(item =>
        {
            if (store.Pushed.TryGetValue((kind, key(item)), out var id))
                return new SyncItemResult(key(item), SyncOutcome.Duplicate, id, null);
            var result = take(item);
            if (result.Outcome is SyncOutcome.Created or SyncOutcome.Updated)
                store.Pushed[(kind, key(item))] = result.ServerId;
            return result;
        })];

    private static SyncItemResult Refused(Guid clientRefId, string message) => new(clientRefId, SyncOutcome.Rejected, null, message);

    private static bool Placed(double? lat, double? lng) => lat is >= -90 and <= 90 && lng is >= -180 and <= 180;

    /// <summary>
    /// E19. What the phone captured, each item with its own result: new shops (waiting for approval), a shop's first
    /// location, no-sale visits, drops' outcomes (Deliveries.cs), and pings, which are kept only while tracking is on
    /// for the tenant and the person.
    /// </summary>
    private static SyncPushResponse Push(SyncPushRequest req, HttpContext http, Store store)
    {
        var me = http.Me();
        var tenant = me.TenantId ?? 0;
        lock (store.Gate)
        {
            FieldShop? ShopOf(int id) => store.Shops.FirstOrDefault(s => s.Id == id && s.TenantId == tenant && !s.IsDeleted);
            var tracked = store.FieldSettingsOf(tenant).TrackingEnabled
                && FeaturesApi.EffectiveKeys(store, me.User, me.Session.Role).Contains("location_tracking");
            var pings = tracked ? (req.Pings ?? []).Where(p => Placed(p.Latitude, p.Longitude)).ToList() : [];
            store.Pings.AddRange(pings.Select(p => new LocationPing
            {
                Id = store.NextId<LocationPing>(), TenantId = tenant, UserId = me.User.Id, Latitude = p.Latitude, Longitude = p.Longitude,
                AccuracyMetres = p.AccuracyMetres, RecordedAt = p.RecordedAt, BatteryPercent = p.BatteryPercent,
            }));
            return new SyncPushResponse(
                Each(store, "order", req.Orders, o => o.ClientRefId, o => OrdersApi.Take(store, me, o)),
                Each(store, "shop", req.Shops, s => s.ClientRefId, s =>
                {
                    if (string.IsNullOrWhiteSpace(s.ShopName))
                        return Refused(s.ClientRefId, "A shop name is required.");
                    if ((s.Latitude ?? s.Longitude) is not null && !Placed(s.Latitude, s.Longitude))
                        return Refused(s.ClientRefId, "A location needs a latitude (-90 to 90) and a longitude (-180 to 180).");
                    // The phone number is what tells a shop a colleague registered already (the last ten digits).
                    static string Digits(string? phone) => new([.. (phone ?? "").Where(char.IsDigit).TakeLast(10)]);
                    if (Digits(s.Phone) is { Length: 10 } phone && store.Shops.FirstOrDefault(x => x.TenantId == tenant && !x.IsDeleted
                            && x.IsActive && Digits(x.Phone) == phone) is { } same)
                        return new SyncItemResult(s.ClientRefId, SyncOutcome.Duplicate, same.Id, $"{same.ShopName} has this phone number already.");
                    var shop = new FieldShop
                    {
                        Id = store.NextId<FieldShop>(), TenantId = tenant, ShopName = s.ShopName.Trim(), OwnerName = Clean(s.OwnerName),
                        Phone = Clean(s.Phone), Category = Clean(s.Category), City = Clean(s.City), Address = Clean(s.Address),
                        Latitude = s.Latitude, Longitude = s.Longitude, RegisteredByUserId = me.User.Id, CreatedBy = me.User.Id,
                    };
                    store.Shops.Add(shop);
                    return new SyncItemResult(s.ClientRefId, SyncOutcome.Created, shop.Id, null);
                }),
                DeliveriesApi.Complete(store, me, req.Deliveries),
                pings.Count,
                DateTime.UtcNow,
                Each(store, "return", req.Returns, r => r.ClientRefId, r => Refused(r.ClientRefId, "Returns cannot be sent to this server yet.")),
                Each(store, "shopLocation", req.ShopLocations, l => l.ClientRefId, l =>
                {
                    if (ShopOf(l.ShopId) is not { } shop)
                        return Refused(l.ClientRefId, "That shop was not found.");
                    if (!Placed(l.Latitude, l.Longitude))
                        return Refused(l.ClientRefId, "A location needs a latitude (-90 to 90) and a longitude (-180 to 180).");
                    if (shop.Latitude is not null)
                        return new SyncItemResult(l.ClientRefId, SyncOutcome.Conflict, shop.Id, $"{shop.ShopName} already has its location; it is fixed once set.");
                    (shop.Latitude, shop.Longitude, shop.UpdatedAt, shop.UpdatedBy) = (l.Latitude, l.Longitude, DateTime.UtcNow, me.User.Id);
                    return new SyncItemResult(l.ClientRefId, SyncOutcome.Updated, shop.Id, null);
                }),
                Each(store, "visit", req.Visits, v => v.ClientRefId, v =>
                {
                    if (ShopOf(v.ShopId) is not { } shop)
                        return Refused(v.ClientRefId, "That shop was not found.");
                    if (!Enum.IsDefined(v.Reason))
                        return Refused(v.ClientRefId, "Pick why there was no order.");
                    if (v.Reason == VisitNoSaleReason.Other && string.IsNullOrWhiteSpace(v.Note))
                        return Refused(v.ClientRefId, "Say what happened when the reason is something else.");
                    var visit = new FieldVisit
                    {
                        Id = store.NextId<FieldVisit>(), TenantId = tenant, UserId = me.User.Id, ShopId = shop.Id, Latitude = v.Latitude,
                        Longitude = v.Longitude, AccuracyMetres = v.AccuracyMetres, Reason = v.Reason, Note = v.Note?.Trim(), At = v.At,
                        DistanceMetres = shop.Latitude is { } lat && shop.Longitude is { } lng ? GeoMath.DistanceMetres(v.Latitude, v.Longitude, lat, lng) : null,
                    };
                    store.Visits.Add(visit);
                    return new SyncItemResult(v.ClientRefId, SyncOutcome.Created, visit.Id, null);
                }));
        }
    }

    // ---- The working day (E85-E87)

    private static DayCheckInDto Dto(FieldDayCheckIn? day, DateTime date) => day is null
        ? new(date.Date, null, null, null, null, null, null)
        : new(day.WorkDate, day.CheckedInAt, day.CheckedInLatitude, day.CheckedInLongitude, day.CheckedInPlaceName,
            day.CheckedOutAt, day.CheckedOutPlaceName);

    /// <summary>Where a position is, in the tenant's own terms: at a shop it sells to, or at the office; null elsewhere.</summary>
    public static string? PlaceAt(Store store, int tenant, double? lat, double? lng)
    {
        if (lat is not { } la || lng is not { } lo)
            return null;
        var radius = store.FieldSettingsOf(tenant).ShopMatchRadiusMetres;
        var shop = store.Shops.Where(s => s.TenantId == tenant && Sellable(s) && s.Latitude is not null && s.Longitude is not null)
            .Select(s => (s.ShopName, Metres: GeoMath.DistanceMetres(la, lo, s.Latitude!.Value, s.Longitude!.Value)))
            .Where(s => s.Metres <= radius).OrderBy(s => s.Metres).FirstOrDefault();
        var office = store.AttendanceSettingsOf(tenant);
        return shop.ShopName is not null ? $"At {shop.ShopName}"
            : office.OfficeLatitude is { } ola && office.OfficeLongitude is { } olo && GeoMath.DistanceMetres(la, lo, ola, olo) <= office.RadiusMetres
                ? "At the office" : null;
    }

    /// <summary>E86. Starts today; once a day.</summary>
    private static IResult CheckIn(DayCheckInRequest req, HttpContext http, Store store)
    {
        if (req.WorkDate.Date != Ist.Today)
            return ApiError.Result(400, "A day is checked in on the day itself.");
        var me = http.Me().User;
        lock (store.Gate)
        {
            if (store.DayOf(me.Id, Ist.Today) is { } day)
                return ApiError.Result(409, day.CheckedOutAt is null
                    ? $"You checked in at {day.CheckedInAt.ToIst():hh:mm tt} already." : "Your day is closed.");
            day = new FieldDayCheckIn
            {
                Id = store.NextId<FieldDayCheckIn>(), TenantId = me.TenantId ?? 0, UserId = me.Id, WorkDate = Ist.Today, CheckedInAt = DateTime.UtcNow,
                CheckedInLatitude = req.Latitude, CheckedInLongitude = req.Longitude, CheckedInAccuracyMetres = req.AccuracyMetres,
                CheckedInPlaceName = PlaceAt(store, me.TenantId ?? 0, req.Latitude, req.Longitude),
            };
            store.DayCheckIns.Add(day);
            return Results.Ok(Dto(day, Ist.Today));
        }
    }

    /// <summary>E87. Ends a day checked in; a day checked out is closed.</summary>
    private static IResult CheckOut(DayCheckInRequest req, HttpContext http, Store store)
    {
        if (req.WorkDate.Date != Ist.Today)
            return ApiError.Result(400, "A day is checked out on the day itself.");
        var me = http.Me().User;
        lock (store.Gate)
        {
            if (store.DayOf(me.Id, Ist.Today) is not { } day)
                return ApiError.Result(409, "Check in before checking out.");
            if (day.CheckedOutAt is not null)
                return ApiError.Result(409, "Your day is closed.");
            (day.CheckedOutAt, day.CheckedOutLatitude, day.CheckedOutLongitude) = (DateTime.UtcNow, req.Latitude, req.Longitude);
            day.CheckedOutPlaceName = PlaceAt(store, me.TenantId ?? 0, req.Latitude, req.Longitude);
            day.UpdatedAt = DateTime.UtcNow;
            return Results.Ok(Dto(day, Ist.Today));
        }
    }
}
