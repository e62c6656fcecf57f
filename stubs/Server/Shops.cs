// Stand-in for the SalesPortal REST API: shops with their approval and closure, beats and vehicles (contract E20-E27, E65-E71).
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using static SalesPortal.Server.Input;

namespace SalesPortal.Server;

/// <summary>
/// A shop on the tenant's books. Core's <see cref="Shop"/> has no members yet, so they sit here. A closed shop
/// stays (<see cref="ClosedAt"/> set): its orders and balance are history.
/// </summary>
public sealed class FieldShop : Shop
{
    public int TenantId { get; set; }
    public string ShopName { get; set; } = "";
    public string? OwnerName { get; set; }
    public string? Phone { get; set; }
    public string? Category { get; set; }
    public string? City { get; set; }
    public string? Address { get; set; }
    public string? GstNumber { get; set; }
    /// <summary>The GPS anchor: set once (at the door), never moved by an edit.</summary>
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public decimal? CreditLimit { get; set; }
    public ShopApprovalStatus ApprovalStatus { get; set; } = ShopApprovalStatus.Pending;
    /// <summary>The approver's note, or why it was sent back.</summary>
    public string? ApprovalNote { get; set; }
    public DateTime? ApprovalAt { get; set; }
    public int? ApprovalByUserId { get; set; }
    public string? CancellationNote { get; set; }
    /// <summary>How often a shop sent back was saved again for another look.</summary>
    public int ResubmitCount { get; set; }
    /// <summary>The salesman who registered it from his phone; null when the office added it.</summary>
    public int? RegisteredByUserId { get; set; }
    /// <summary>The owner confirmed the registration by OTP.</summary>
    public bool IsVerified { get; set; }
    public DateTime? ClosedAt { get; set; }
    public string? ClosureReason { get; set; }
    public int? ClosedByUserId { get; set; }
    public DateTime? ReopenedAt { get; set; }
    public string? ReopenNote { get; set; }

    /// <summary>Open and not withdrawn: orders may be taken once it is approved.</summary>
    public bool IsActive => ClosedAt is null && ApprovalStatus != ShopApprovalStatus.Cancelled;
}

public sealed partial class Store
{
    public List<FieldShop> Shops { get; } = [];
    /// <summary>
    /// Beats (Core's <see cref="SalesRoute"/>): their shops in call order in <c>Shops</c> (by <c>SortOrder</c>), their
    /// weekdays in <c>Schedules</c>. A deleted beat is marked <c>IsDeleted</c>: orders taken on it keep its id.
    /// </summary>
    public List<SalesRoute> Routes { get; } = [];
    /// <summary>Delivery vehicles; <c>AssignedUserId</c> is the driver.</summary>
    public List<DeliveryVehicle> Vehicles { get; } = [];

    /// <summary>What a shop owes: the sum of its account (<see cref="Ledger"/>). Hold <see cref="Gate"/>.</summary>
    public decimal OutstandingOf(int shopId) => Ledger.Where(e => e.ShopId == shopId && !e.IsDeleted).Sum(e => e.Amount);
}

/// <summary>E22. The app sends <c>shopId</c>; Core's <see cref="SaveShopRequest"/> says <c>id</c>, so both count.</summary>
public record SaveShopBody(int? ShopId, int? Id, string? ShopName, string? OwnerName, string? Phone, string? Category,
    string? City, string? Address, double? Latitude, double? Longitude, decimal? CreditLimit, string? GstNumber);
/// <summary>E25. The app's <c>CancelRegistrationDto</c> says <c>reason</c>; Core's resubmit request says <c>comment</c>.</summary>
public record CancelRegistrationBody(string? Reason, string? Comment);
/// <summary>E68. The app sends <c>shopIds</c>; Core's <see cref="SetRouteShopsRequest"/> says <c>shopIdsInOrder</c>.</summary>
public record RouteShopsBody(List<int>? ShopIds, List<int>? ShopIdsInOrder);
/// <summary>E71. The app sends <c>vehicleId</c> (null creates); Core's <see cref="SaveVehicleRequest"/> says <c>id</c>.</summary>
public record SaveVehicleBody(int? VehicleId, int? Id, string? RegistrationNumber, string? VehicleType, decimal? CapacityKg,
    int? AssignedUserId, bool IsActive);

public static class ShopsApi
{
    private const StringComparison AnyCase = StringComparison.OrdinalIgnoreCase;

    public static void MapShops(this IEndpointRouteBuilder api)
    {
        var signedIn = api.SignedIn();
        signedIn.MapGet("field/admin/shops", List);
        signedIn.MapGet("field/admin/shops/{id:int}", ById);
        signedIn.MapPost("field/admin/shops", Save);
        signedIn.MapPost("field/admin/shops/{id:int}/approve", Approve);
        signedIn.MapPost("field/admin/shops/{id:int}/reject", Reject);
        signedIn.MapPost("field/shops/{id:int}/cancel", CancelRegistration);
        signedIn.MapPost("field/admin/shops/{id:int}/close", Close);
        signedIn.MapPost("field/admin/shops/{id:int}/reopen", Reopen);
        signedIn.MapGet("field/admin/routes", Routes);
        signedIn.MapGet("field/admin/routes/{id:int}", RouteById);
        signedIn.MapPost("field/admin/routes", SaveRoute);
        signedIn.MapPut("field/admin/routes/{id:int}/shops", SetRouteShops);
        signedIn.MapDelete("field/admin/routes/{id:int}", DeleteRoute);
        signedIn.MapGet("field/admin/vehicles", Vehicles);
        signedIn.MapPost("field/admin/vehicles", SaveVehicle);
    }

    /// <summary>Shops, beats and vans are the office's to change; everyone signed in may read a shop and the beats.</summary>
    private static IResult? Refused(HttpContext http) =>
        http.Me().IsOffice ? null : ApiError.Result(403, "Only a manager or an administrator can manage shops, beats and vehicles.");



    // ---- Shops (E20-E27)

    private static IEnumerable<FieldShop> ShopsOf(Store store, int tenantId) =>
        store.Shops.Where(s => s.TenantId == tenantId && !s.IsDeleted);

    private static IEnumerable<SalesRoute> RoutesOf(Store store, int tenantId) =>
        store.Routes.Where(r => r.TenantId == tenantId && !r.IsDeleted);

    private static AdminShopDto ShopDto(Store store, FieldShop s) => new(s.Id, s.ShopName, s.OwnerName!, s.Phone!, s.Category!,
        s.City!, s.Address!, s.GstNumber!, s.Latitude, s.Longitude, s.IsActive, s.IsVerified, s.ApprovalStatus, s.ApprovalNote!,
        s.CancellationNote!, s.ApprovalAt, store.NameOf(s.ApprovalByUserId)!, s.ResubmitCount, s.RegisteredByUserId,
        store.NameOf(s.RegisteredByUserId)!, store.OutstandingOf(s.Id), s.CreditLimit, s.CreatedAt, s.ClosedAt, s.ClosureReason,
        store.NameOf(s.ClosedByUserId), s.ReopenedAt,
        [.. RoutesOf(store, s.TenantId).Where(r => r.Shops.Any(x => x.ShopId == s.Id)).OrderBy(r => r.Name).Select(r => r.Name)]);

    /// <summary>E20. One approval state, a search over names, phone and place; closed shops only when asked.</summary>
    private static IResult List(ShopApprovalStatus? status, string? search, bool? includeClosed, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        var term = Clean(search);
        lock (store.Gate)
            return Results.Ok(ShopsOf(store, http.TenantOf())
                .Where(s => status is null || s.ApprovalStatus == status)
                .Where(s => includeClosed == true || s.ClosedAt is null)
                .Where(s => term is null || new[] { s.ShopName, s.OwnerName, s.Phone, s.City, s.Address }.Any(t => t?.Contains(term, AnyCase) == true))
                .OrderBy(s => s.ShopName).Select(s => ShopDto(store, s)).ToList());
    }

    /// <summary>E21. One shop, closed or not: the salesman's shop page reads it too.</summary>
    private static IResult ById(int id, HttpContext http, Store store)
    {
        lock (store.Gate)
            return ShopsOf(store, http.TenantOf()).FirstOrDefault(s => s.Id == id) is { } shop
                ? Results.Ok(ShopDto(store, shop)) : ApiError.Result(404, "That shop was not found.");
    }

    /// <summary>
    /// E22. A new shop waits for approval like one registered at the door. Saving a shop that was sent back puts it
    /// in front of the approver again. The GPS anchor is taken only where none is saved: an edit never moves it.
    /// </summary>
    private static IResult Save(SaveShopBody req, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        var name = Clean(req.ShopName);
        var gst = Clean(req.GstNumber)?.Replace(" ", "").Replace("-", "").ToUpperInvariant();
        if (name is null)
            return ApiError.Result(400, "A shop name is required.");
        if (gst is not null && gst.Length != 15)
            return ApiError.Result(400, $"A GST number is 15 characters; {gst} has {gst.Length}.");
        if (req.CreditLimit < 0)
            return ApiError.Result(400, "A credit limit cannot be negative.");
        if (req.Latitude is < -90 or > 90 || req.Longitude is < -180 or > 180 || (req.Latitude is null) != (req.Longitude is null))
            return ApiError.Result(400, "A location needs a latitude (-90 to 90) and a longitude (-180 to 180).");
        var id = req.ShopId is > 0 ? req.ShopId : req.Id is > 0 ? req.Id : null;
        var me = http.Me();
        lock (store.Gate)
        {
            var shop = id is null ? new FieldShop { TenantId = http.TenantOf(), CreatedBy = me.User.Id }
                : ShopsOf(store, http.TenantOf()).FirstOrDefault(s => s.Id == id);
            if (shop is null)
                return ApiError.Result(404, "That shop was not found.");
            shop.ShopName = name;
            shop.OwnerName = Clean(req.OwnerName);
            shop.Phone = Clean(req.Phone);
            shop.Category = Clean(req.Category);
            shop.City = Clean(req.City);
            shop.Address = Clean(req.Address);
            shop.GstNumber = gst;
            shop.CreditLimit = req.CreditLimit;
            if (shop.Latitude is null && req.Latitude is not null)
                (shop.Latitude, shop.Longitude) = (req.Latitude, req.Longitude);
            if (id is null)
            {
                shop.Id = store.NextId<FieldShop>();
                store.Shops.Add(shop);
                return Results.Ok(new { shop.Id });
            }
            if (shop.ApprovalStatus == ShopApprovalStatus.Rejected)
            {
                shop.ApprovalStatus = ShopApprovalStatus.Pending;
                shop.ResubmitCount++;
            }
            (shop.UpdatedAt, shop.UpdatedBy) = (DateTime.UtcNow, me.User.Id);
            return Results.Ok(new { shop.Id });
        }
    }

    /// <summary>A shop of the caller's tenant, for a decision by the office.</summary>
    private static IResult? Find(int id, HttpContext http, Store store, out FieldShop shop)
    {
        shop = ShopsOf(store, http.TenantOf()).FirstOrDefault(s => s.Id == id)!;
        return Refused(http) ?? (shop is null ? ApiError.Result(404, "That shop was not found.") : null);
    }

    /// <summary>E23. A shop waiting, or one sent back, becomes orderable.</summary>
    private static IResult Approve(int id, ShopDecisionRequest? req, HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            if (Find(id, http, store, out var shop) is { } refused)
                return refused;
            if (shop.ApprovalStatus is not (ShopApprovalStatus.Pending or ShopApprovalStatus.Rejected))
                return ApiError.Result(409, $"{shop.ShopName} is {shop.ApprovalStatus.ToString().ToLowerInvariant()}, so there is nothing to approve.");
            Decide(shop, ShopApprovalStatus.Approved, Clean(req?.Note), http);
        }
        return Results.NoContent();
    }

    /// <summary>E24. Sending back needs the reason the salesperson will read.</summary>
    private static IResult Reject(int id, ShopDecisionRequest? req, HttpContext http, Store store)
    {
        if (Clean(req?.Note) is not { } reason)
            return ApiError.Result(400, "Say what the shop needs before it can be approved.");
        lock (store.Gate)
        {
            if (Find(id, http, store, out var shop) is { } refused)
                return refused;
            if (shop.ApprovalStatus != ShopApprovalStatus.Pending)
                return ApiError.Result(409, $"Only a shop waiting for approval can be sent back; {shop.ShopName} is {shop.ApprovalStatus.ToString().ToLowerInvariant()}.");
            Decide(shop, ShopApprovalStatus.Rejected, reason, http);
        }
        return Results.NoContent();
    }

    private static void Decide(FieldShop shop, ShopApprovalStatus status, string? note, HttpContext http) =>
        (shop.ApprovalStatus, shop.ApprovalNote, shop.ApprovalAt, shop.ApprovalByUserId) = (status, note, DateTime.UtcNow, http.Me().User.Id);

    /// <summary>E25. A registration still undecided is withdrawn, by the office or the salesman who made it.</summary>
    private static IResult CancelRegistration(int id, CancelRegistrationBody? req, HttpContext http, Store store)
    {
        if (Clean(req?.Reason ?? req?.Comment) is not { } reason)
            return ApiError.Result(400, "Say why the registration is withdrawn.");
        lock (store.Gate)
        {
            var shop = ShopsOf(store, http.TenantOf()).FirstOrDefault(s => s.Id == id);
            if (shop is null)
                return ApiError.Result(404, "That shop was not found.");
            if (!http.Me().IsOffice && shop.RegisteredByUserId != http.Me().User.Id)
                return ApiError.Result(403, "Only the office or the salesman who registered a shop can withdraw it.");
            if (shop.ApprovalStatus is not (ShopApprovalStatus.Pending or ShopApprovalStatus.Rejected))
                return ApiError.Result(409, $"{shop.ShopName} is {shop.ApprovalStatus.ToString().ToLowerInvariant()}; only a registration still undecided can be withdrawn.");
            (shop.ApprovalStatus, shop.CancellationNote) = (ShopApprovalStatus.Cancelled, reason);
            (shop.UpdatedAt, shop.UpdatedBy) = (DateTime.UtcNow, http.Me().User.Id);
        }
        return Results.NoContent();
    }

    /// <summary>E26. The shop comes off every beat; what it owes stays on its statement; a reopen undoes the close.</summary>
    private static IResult Close(int id, CloseShopRequest? req, HttpContext http, Store store)
    {
        if (Clean(req?.Reason) is not { } reason)
            return ApiError.Result(400, "Say why the shop is closing.");
        lock (store.Gate)
        {
            if (Find(id, http, store, out var shop) is { } refused)
                return refused;
            if (shop.ClosedAt is not null)
                return ApiError.Result(409, $"{shop.ShopName} is already closed.");
            if (shop.ApprovalStatus == ShopApprovalStatus.Cancelled)
                return ApiError.Result(409, $"{shop.ShopName} was withdrawn, so there is nothing to close.");
            (shop.ClosedAt, shop.ClosureReason, shop.ClosedByUserId) = (DateTime.UtcNow, reason, http.Me().User.Id);
            var beats = RoutesOf(store, shop.TenantId).Where(r => r.Shops.Any(x => x.ShopId == shop.Id)).ToList();
            foreach (var beat in beats)
                Order(beat, beat.Shops.Where(x => x.ShopId != shop.Id).Select(x => x.Shop).ToList(), store);
            var owed = store.OutstandingOf(shop.Id);
            var message = $"{shop.ShopName} is closed" + (beats.Count == 0 ? "." : $" and came off {Count(beats.Count, "beat")}.")
                + (owed > 0 ? $" It still owes ₹{owed:N0}, which stays on its statement." : "");
            return Results.Ok(new CloseShopResult(true, message, ShopDecisionOutcome.Ok, beats.Count, owed));
        }
    }

    /// <summary>E27. Sellable again, but on no beat until someone puts it back on one.</summary>
    private static IResult Reopen(int id, ReopenShopRequest? req, HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            if (Find(id, http, store, out var shop) is { } refused)
                return refused;
            if (shop.ClosedAt is null)
                return ApiError.Result(409, $"{shop.ShopName} is open.");
            (shop.ClosedAt, shop.ClosureReason, shop.ClosedByUserId) = (null, null, null);
            (shop.ReopenedAt, shop.ReopenNote) = (DateTime.UtcNow, Clean(req?.Reason));
            return Results.Ok(new CloseShopResult(true, $"{shop.ShopName} is open again. Put it on a beat if it should be visited.",
                ShopDecisionOutcome.Ok, 0, store.OutstandingOf(shop.Id)));
        }
    }

    private static string Count(int n, string what) => $"{n} {what}{(n == 1 ? "" : "s")}";

    // ---- Beats (E65-E69)

    private static RouteDto RouteDto(Store store, SalesRoute r) => new(r.Id, r.Name, r.Code, r.AssignedUserId,
        store.NameOf(r.AssignedUserId), r.IsActive, [.. r.Schedules.Select(d => d.DayOfWeek).Order()],
        [.. r.Shops.OrderBy(x => x.SortOrder).Select(x => (Row: x, Shop: (FieldShop)x.Shop)).Select(p => new RouteShopRowDto(
            p.Row.Id, p.Shop.Id, p.Shop.ShopName, p.Shop.Address ?? p.Shop.City, p.Row.SortOrder, p.Shop.Latitude, p.Shop.Longitude))]);

    /// <summary>E65. Every beat with its days and its shops in call order, located or not.</summary>
    private static List<RouteDto> Routes(HttpContext http, Store store)
    {
        lock (store.Gate)
            return [.. RoutesOf(store, http.TenantOf()).OrderBy(r => r.Name).Select(r => RouteDto(store, r))];
    }

    /// <summary>E66.</summary>
    private static IResult RouteById(int id, HttpContext http, Store store)
    {
        lock (store.Gate)
            return RoutesOf(store, http.TenantOf()).FirstOrDefault(r => r.Id == id) is { } route
                ? Results.Ok(RouteDto(store, route)) : ApiError.Result(404, "That beat was not found.");
    }

    /// <summary>E67. Names and codes are unique among the beats; the walker is an active sales or delivery person.</summary>
    private static IResult SaveRoute(SaveRouteRequest req, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        var (name, code) = (Clean(req.Name), Clean(req.Code));
        var days = (req.Days ?? []).Distinct().ToList();
        if (name is null)
            return ApiError.Result(400, "A beat needs a name.");
        if (days.Any(d => d is < 0 or > 6))
            return ApiError.Result(400, "Days run from 0 (Sunday) to 6 (Saturday).");
        var tenantId = http.TenantOf();
        lock (store.Gate)
        {
            var route = req.Id is > 0 ? RoutesOf(store, tenantId).FirstOrDefault(r => r.Id == req.Id)
                : new SalesRoute { Id = store.NextId<SalesRoute>(), TenantId = tenantId };
            if (route is null)
                return ApiError.Result(404, "That beat was not found.");
            var others = RoutesOf(store, tenantId).Where(r => r.Id != route.Id).ToList();
            if (others.FirstOrDefault(r => r.Name.Equals(name, AnyCase)) is { } same)
                return ApiError.Result(409, $"There is already a beat called {same.Name}.");
            if (code is not null && others.FirstOrDefault(r => code.Equals(r.Code, AnyCase)) is { } coded)
                return ApiError.Result(409, $"The code {code} is already used by {coded.Name}.");
            if (req.AssignedUserId is { } userId)
            {
                var walker = store.Users.FirstOrDefault(u => u.Id == userId && u.TenantId == tenantId && !u.IsDeleted);
                if (walker is null)
                    return ApiError.Result(400, "The person chosen to walk the beat was not found.");
                if (walker.Role is not (UserRole.SalesPerson or UserRole.DeliveryPerson))
                    return ApiError.Result(400, $"{walker.FullName} cannot walk a beat: only a sales or delivery person can.");
                if (!walker.IsActive)
                    return ApiError.Result(400, $"{walker.FullName} is switched off, so cannot be given a beat.");
            }
            (route.Name, route.Code, route.AssignedUserId, route.IsActive) = (name, code, req.AssignedUserId, req.IsActive);
            route.Schedules = [.. days.Select(d => new SalesRouteSchedule
            {
                Id = store.NextId<SalesRouteSchedule>(), TenantId = tenantId, SalesRouteId = route.Id, DayOfWeek = (DayOfWeek)d,
            })];
            if (req.Id is > 0)
                route.UpdatedAt = DateTime.UtcNow;
            else
                store.Routes.Add(route);
            return Results.Ok(new { route.Id });
        }
    }

    /// <summary>E68. The beat's whole shop list in call order. A closed shop is visited by nobody; one sent back stays where it was, but joins no beat.</summary>
    private static IResult SetRouteShops(int id, RouteShopsBody req, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        var ids = req.ShopIds ?? req.ShopIdsInOrder ?? [];
        lock (store.Gate)
        {
            var tenantId = http.TenantOf();
            if (RoutesOf(store, tenantId).FirstOrDefault(r => r.Id == id) is not { } route)
                return ApiError.Result(404, "That beat was not found.");
            var shops = new List<Shop>();
            foreach (var shopId in ids)
            {
                if (ShopsOf(store, tenantId).FirstOrDefault(s => s.Id == shopId) is not { } shop)
                    return ApiError.Result(400, "One of the shops was not found.");
                if (shops.Contains(shop))
                    return ApiError.Result(400, $"{shop.ShopName} is on the list twice.");
                if (shop.ClosedAt is not null)
                    return ApiError.Result(400, $"{shop.ShopName} is closed, so it cannot go on a beat.");
                if (shop.ApprovalStatus == ShopApprovalStatus.Rejected && !route.Shops.Any(x => x.ShopId == shop.Id))
                    return ApiError.Result(400, $"{shop.ShopName} was sent back, so it cannot go on a beat until it is approved.");
                shops.Add(shop);
            }
            Order(route, shops, store);
            route.UpdatedAt = DateTime.UtcNow;
        }
        return Results.NoContent();
    }

    /// <summary>Puts a beat's shops in the order given, numbered from 1.</summary>
    private static void Order(SalesRoute route, List<Shop> shops, Store store) =>
        route.Shops = [.. shops.Select((s, i) => new SalesRouteShop
        {
            Id = store.NextId<SalesRouteShop>(), TenantId = route.TenantId, SalesRouteId = route.Id, ShopId = s.Id, SortOrder = i + 1, Shop = s,
        })];

    /// <summary>E69. The beat and its shop order go; its shops stay.</summary>
    private static IResult DeleteRoute(int id, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        lock (store.Gate)
        {
            if (RoutesOf(store, http.TenantOf()).FirstOrDefault(r => r.Id == id) is not { } route)
                return ApiError.Result(404, "That beat was not found.");
            (route.IsDeleted, route.UpdatedAt) = (true, DateTime.UtcNow);
        }
        return Results.NoContent();
    }

    // ---- Vehicles (E70-E71)

    private static IEnumerable<DeliveryVehicle> VehiclesOf(Store store, int tenantId) =>
        store.Vehicles.Where(v => v.TenantId == tenantId && !v.IsDeleted);

    /// <summary>E70. Every vehicle, with its driver's name.</summary>
    private static IResult Vehicles(HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        lock (store.Gate)
            return Results.Ok(VehiclesOf(store, http.TenantOf()).OrderBy(v => v.RegistrationNumber).Select(v => new VehicleDto(v.Id,
                v.RegistrationNumber, v.VehicleType!, v.CapacityKg, v.AssignedUserId, store.NameOf(v.AssignedUserId), v.IsActive)).ToList());
    }

    /// <summary>E71. A registration is one vehicle however it is spaced; the driver is an active delivery person.</summary>
    private static IResult SaveVehicle(SaveVehicleBody req, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        var registration = Clean(req.RegistrationNumber)?.ToUpperInvariant();
        if (registration is null)
            return ApiError.Result(400, "A registration number is required.");
        if (req.CapacityKg < 0)
            return ApiError.Result(400, "Capacity cannot be negative.");
        static string Plate(string text) => new([.. text.Where(char.IsLetterOrDigit)]);
        var id = req.VehicleId ?? req.Id;
        var tenantId = http.TenantOf();
        lock (store.Gate)
        {
            var vehicle = id is null ? new DeliveryVehicle { Id = store.NextId<DeliveryVehicle>(), TenantId = tenantId }
                : VehiclesOf(store, tenantId).FirstOrDefault(v => v.Id == id);
            if (vehicle is null)
                return ApiError.Result(404, "That vehicle was not found.");
            if (VehiclesOf(store, tenantId).FirstOrDefault(v => v.Id != vehicle.Id && Plate(v.RegistrationNumber) == Plate(registration)) is { } twin)
                return ApiError.Result(409, $"{twin.RegistrationNumber} is already registered.");
            if (req.AssignedUserId is { } driverId)
            {
                var driver = store.Users.FirstOrDefault(u => u.Id == driverId && u.TenantId == tenantId && !u.IsDeleted);
                if (driver is null)
                    return ApiError.Result(400, "The driver chosen was not found.");
                if (driver.Role != UserRole.DeliveryPerson || !driver.IsActive)
                    return ApiError.Result(400, $"{driver.FullName} is not active delivery staff, so cannot drive a vehicle.");
            }
            (vehicle.RegistrationNumber, vehicle.VehicleType, vehicle.CapacityKg) = (registration, Clean(req.VehicleType), req.CapacityKg);
            (vehicle.AssignedUserId, vehicle.IsActive) = (req.AssignedUserId, req.IsActive);
            if (id is null)
                store.Vehicles.Add(vehicle);
            else
                vehicle.UpdatedAt = DateTime.UtcNow;
            return Results.Ok(new { vehicle.Id });
        }
    }
}
