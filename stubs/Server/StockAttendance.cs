// Stand-in for the SalesPortal REST API: depot stock and staff attendance (contract E72-E84).
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Geo;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using static SalesPortal.Server.Input;

namespace SalesPortal.Server;

public sealed partial class Store
{
    /// <summary>
    /// Every stock movement, the one record of stock: balances are always summed from these, never kept. Quantities
    /// are positive and the kind carries the sign (a count carries the figure counted). Post through <see cref="PostStock"/>.
    /// </summary>
    public List<StockMovement> StockMovements { get; } = [];
    /// <summary>Who attendance is taken for; people with a login join through <see cref="StaffOf"/>.</summary>
    public List<StaffMember> StaffMembers { get; } = [];
    /// <summary>One row per person per day marked; a day nobody marked has none.</summary>
    public List<AttendanceRecord> AttendanceRecords { get; } = [];
    /// <summary>Read a tenant's through <see cref="AttendanceSettingsOf"/>.</summary>
    public List<AttendanceSettings> AttendanceSettings { get; } = [];

    /// <summary>
    /// Posts one movement and gives it its id. Orders, deliveries and returns post their <see cref="StockMovementKind.Sale"/>
    /// and <see cref="StockMovementKind.Return"/> rows here, linked by <c>FieldOrderId</c> or <c>ReturnNoteId</c>, and take
    /// them out of <see cref="StockMovements"/> to undo; the balances follow. Call it holding <see cref="Gate"/>.
    /// </summary>
    public StockMovement PostStock(StockMovement movement)
    {
        movement.Id = NextId<StockMovement>();
        StockMovements.Add(movement);
        return movement;
    }

    /// <summary>
    /// One item's movements in the order they happened (by day, then as recorded), each with what it did to the
    /// stock and the balance after it. A count sets the balance, so it did the difference. Hold <see cref="Gate"/>.
    /// </summary>
    public List<(StockMovement Movement, decimal Change, decimal Balance)> StockLedger(int tenantId, int productId, int? variantId)
    {
        var balance = 0m;
        var ledger = new List<(StockMovement, decimal, decimal)>();
        foreach (var m in StockMovements.Where(m => m.TenantId == tenantId && m.ProductId == productId
                     && m.ProductVariantId == variantId).OrderBy(m => m.MovementDate.Date).ThenBy(m => m.Id))
        {
            var change = StockAttendanceApi.Change(m.Kind, m.Quantity, balance);
            balance += change;
            ledger.Add((m, change, balance));
        }
        return ledger;
    }

    /// <summary>
    /// A tenant's attendance list. Everyone with a login is on it, their name, phone and type following their
    /// account; they start taken, administrators not. Call it holding <see cref="Gate"/>.
    /// </summary>
    public List<StaffMember> StaffOf(int tenantId)
    {
        foreach (var user in Users.Where(u => u.TenantId == tenantId && !u.IsDeleted))
        {
            var member = StaffMembers.FirstOrDefault(s => s.UserId == user.Id);
            if (member is null)
                StaffMembers.Add(member = new StaffMember
                {
                    Id = NextId<StaffMember>(), TenantId = tenantId, UserId = user.Id,
                    IsActive = user.Role is not (UserRole.TenantAdmin or UserRole.SuperAdmin),
                });
            (member.Name, member.PhoneNumber) = (user.FullName, user.PhoneNumber);
            member.StaffType = user.Role switch
            {
                UserRole.SalesPerson => StaffType.SalesPerson,
                UserRole.DeliveryPerson => StaffType.DeliveryPerson,
                UserRole.Manager => StaffType.Manager,
                _ => StaffType.Admin,
            };
        }
        var gone = Users.Where(u => u.IsDeleted).Select(u => (int?)u.Id).ToHashSet();
        return [.. StaffMembers.Where(s => s.TenantId == tenantId && !gone.Contains(s.UserId)).OrderBy(s => s.Name)];
    }

    /// <summary>A tenant's office and radius: no office and 100 m until an admin saves them. Hold <see cref="Gate"/>.</summary>
    public AttendanceSettings AttendanceSettingsOf(int tenantId)
    {
        if (AttendanceSettings.FirstOrDefault(s => s.TenantId == tenantId) is { } settings)
            return settings;
        settings = new AttendanceSettings { Id = NextId<AttendanceSettings>(), TenantId = tenantId };
        AttendanceSettings.Add(settings);
        return settings;
    }
}

public static class StockAttendanceApi
{
    public static void MapStockAttendance(this IEndpointRouteBuilder api)
    {
        var signedIn = api.SignedIn();
        signedIn.MapGet("stock", Balances);
        signedIn.MapGet("stock/movements", Movements);
        signedIn.MapPost("stock", Record);
        signedIn.MapDelete("stock/{id:int}", DeleteMovement);
        signedIn.MapGet("attendance/day", Day);
        signedIn.MapPost("attendance/day", Mark);
        signedIn.MapGet("attendance/month", Month);
        signedIn.MapGet("attendance/staff", Staff);
        signedIn.MapPost("attendance/staff", SaveStaff);
        signedIn.MapGet("attendance/settings", Settings);
        signedIn.MapPost("attendance/settings", SaveSettings);
        signedIn.MapGet("attendance/me", Mine);
        signedIn.MapPost("attendance/me", MarkSelf);
    }

    /// <summary>
    /// What a movement does to a balance: purchases, production and returns add, damage and sales take away, and a
    /// count sets the balance to the figure counted, so it does the difference.
    /// </summary>
    public static decimal Change(StockMovementKind kind, decimal quantity, decimal balanceBefore) => kind switch
    {
        StockMovementKind.Count => quantity - balanceBefore,
        StockMovementKind.Damage or StockMovementKind.Sale => -quantity,
        _ => quantity,
    };

    /// <summary>A distance as people say it: metres up close, kilometres further.</summary>
    private static string Distance(double metres) => metres < 1000 ? $"{metres:0} m" : $"{metres / 1000:0.0} km";

    /// <summary>Stock and attendance are kept by the office; a salesman only marks himself.</summary>
    private static IResult? Refused(HttpContext http, string what) =>
        http.Me().IsOffice
            ? null : ApiError.Result(403, $"Only a manager or an administrator can {what}.");

    // ---- Stock (E72-E75)

    /// <summary>Hand-recorded movements may be taken back; sales and returns leave with their order or return note.</summary>
    private static bool CanDelete(StockMovement m) =>
        m.Kind is not (StockMovementKind.Sale or StockMovementKind.Return) && m.FieldOrderId is null && m.ReturnNoteId is null;

    /// <summary>
    /// The items stock is kept for: each pack of a product, or the product itself when it has no packs or has
    /// movements of its own.
    /// </summary>
    private static IEnumerable<(CatalogueProduct Product, ProductVariant? Pack)> Items(Store store, int tenantId) =>
        store.Products.Where(p => p.TenantId == tenantId && !p.IsDeleted).OrderBy(p => p.Name).SelectMany(p =>
        {
            var packs = store.ProductVariants.Where(v => v.ProductId == p.Id && !v.IsDeleted).OrderBy(v => v.SortOrder).ToList();
            var own = packs.Count == 0 || store.StockMovements.Any(m => m.ProductId == p.Id && m.ProductVariantId is null);
            return (own ? [(p, (ProductVariant?)null)] : Array.Empty<(CatalogueProduct, ProductVariant?)>())
                .Concat(packs.Select(v => (p, (ProductVariant?)v)));
        });

    /// <summary>E72. One row per item, those never counted included.</summary>
    private static IResult Balances(HttpContext http, Store store)
    {
        if (Refused(http, "see the stock") is { } refused)
            return refused;
        var tenant = http.TenantOf();
        lock (store.Gate)
            return Results.Ok(Items(store, tenant).Select(i =>
            {
                var ledger = store.StockLedger(tenant, i.Product.Id, i.Pack?.Id);
                return new StockBalanceDto(i.Product.Id, i.Pack?.Id, i.Product.Name, i.Pack?.VariantLabel,
                    i.Pack?.Unit ?? i.Product.Unit, i.Pack?.Sku ?? i.Product.Sku, ledger.LastOrDefault().Balance,
                    ledger.Count == 0 ? null : ledger.Max(l => l.Movement.MovementDate));
            }).ToList());
    }

    /// <summary>E73. One item's movements, newest first; a count shows the difference it made and the figure counted.</summary>
    private static IResult Movements(int productId, int? variantId, int? take, HttpContext http, Store store)
    {
        if (Refused(http, "see the stock") is { } refused)
            return refused;
        var tenant = http.TenantOf();
        lock (store.Gate)
        {
            var variant = variantId is > 0 ? variantId : null;
            var product = store.Products.FirstOrDefault(p => p.Id == productId && p.TenantId == tenant);
            var pack = store.ProductVariants.FirstOrDefault(v => v.Id == variant && v.ProductId == productId);
            if (product is null || (variant is not null && pack is null))
                return ApiError.Result(404, "That item was not found.");
            return Results.Ok(store.StockLedger(tenant, productId, variant).AsEnumerable().Reverse().Take(take ?? 200)
                .Select(l => new StockMovementDto(l.Movement.Id, productId, variant, product.Name, pack?.VariantLabel,
                    l.Movement.Kind, l.Change, l.Movement.MovementDate, l.Movement.Supplier, l.Movement.BillNumber,
                    l.Movement.Rate, l.Movement.Kind == StockMovementKind.Count
                        ? string.Join(" · ", new[] { $"Counted {l.Movement.Quantity:0.###}", l.Movement.Note }.Where(s => s is not null))
                        : l.Movement.Note,
                    l.Movement.FieldOrderId, store.Orders.FirstOrDefault(o => o.Id == l.Movement.FieldOrderId)?.OrderNumber, l.Movement.ReturnNoteId,
                    store.Users.FirstOrDefault(u => u.Id == l.Movement.RecordedByUserId)?.FullName!,
                    l.Movement.CreatedAt, CanDelete(l.Movement)))
                .ToList());
        }
    }

    /// <summary>E74. An opening or count (set to), a purchase, production, or damage, recorded by hand.</summary>
    private static IResult Record(RecordStockRequest req, HttpContext http, Store store)
    {
        if (Refused(http, "record stock") is { } refused)
            return refused;
        var kind = req.Kind;
        if (kind is not (StockMovementKind.Count or StockMovementKind.Purchase or StockMovementKind.Production or StockMovementKind.Damage))
            return ApiError.Result(400, "Sales and returns are recorded by their orders and return notes.");
        if (req.Quantity < 0 || (req.Quantity == 0 && kind != StockMovementKind.Count))
            return ApiError.Result(400, "Enter a quantity above zero.");
        if (req.Rate < 0)
            return ApiError.Result(400, "The rate cannot be below zero.");
        var date = (req.MovementDate ?? Ist.Today).Date;
        if (date > Ist.Today)
            return ApiError.Result(400, "Stock cannot be recorded for a day that has not come yet.");
        var tenant = http.TenantOf();
        lock (store.Gate)
        {
            if (!store.Products.Any(p => p.Id == req.ProductId && p.TenantId == tenant && !p.IsDeleted))
                return ApiError.Result(404, "That product was not found.");
            if (req.ProductVariantId is { } v && !store.ProductVariants.Any(p => p.Id == v && p.ProductId == req.ProductId && !p.IsDeleted))
                return ApiError.Result(404, "That pack was not found.");
            var purchase = kind == StockMovementKind.Purchase;
            var movement = store.PostStock(new StockMovement
            {
                TenantId = tenant, ProductId = req.ProductId, ProductVariantId = req.ProductVariantId, Kind = kind,
                Quantity = req.Quantity, MovementDate = date, Supplier = purchase ? Clean(req.Supplier) : null,
                BillNumber = purchase ? Clean(req.BillNumber) : null,
                Rate = purchase || kind == StockMovementKind.Production ? req.Rate : null, Note = Clean(req.Note),
                RecordedByUserId = http.Me().User.Id, CreatedBy = http.Me().User.Id,
            });
            return Results.Ok(new { movement.Id });
        }
    }

    /// <summary>E75. Takes back a hand-recorded movement; every balance after it is summed again without it.</summary>
    private static IResult DeleteMovement(int id, HttpContext http, Store store)
    {
        if (Refused(http, "change the stock") is { } refused)
            return refused;
        lock (store.Gate)
        {
            if (store.StockMovements.FirstOrDefault(m => m.Id == id && m.TenantId == http.TenantOf()) is not { } movement)
                return ApiError.Result(404, "That entry was not found.");
            if (!CanDelete(movement))
                return ApiError.Result(400, "A sale or return goes with its order or return note.");
            store.StockMovements.Remove(movement);
        }
        return Results.NoContent();
    }


    // ---- Attendance (E76-E84)

    /// <summary>The people a day or month shows: those taken now, and anyone marked in it.</summary>
    private static List<StaffMember> Listed(Store store, int tenant, Func<AttendanceRecord, bool> inPeriod)
    {
        var marked = store.AttendanceRecords.Where(r => r.TenantId == tenant && inPeriod(r)).Select(r => r.StaffMemberId).ToHashSet();
        return [.. store.StaffOf(tenant).Where(s => s.IsActive || marked.Contains(s.Id))];
    }

    private static AttendanceDayDto DayOf(Store store, int tenant, DateTime date)
    {
        var records = store.AttendanceRecords.Where(r => r.TenantId == tenant && r.WorkDate == date).ToDictionary(r => r.StaffMemberId);
        return new AttendanceDayDto(date, [.. Listed(store, tenant, r => r.WorkDate == date).Select(s =>
        {
            var r = records.GetValueOrDefault(s.Id);
            return new AttendanceDayRowDto(s.Id, s.Name, s.StaffType, s.UserId is not null, r?.Status, r?.Source,
                r?.MarkedAt, r?.DistanceMetres, r?.Note, s.UserId is { } userId ? store.DayOf(userId, date)?.CheckedInAt : null);
        })]);
    }

    /// <summary>E76. Everyone taken, marked or not, for a day up to today.</summary>
    private static IResult Day(DateTime date, HttpContext http, Store store)
    {
        if (Refused(http, "take attendance") is { } refused)
            return refused;
        if (date.Date > Ist.Today)
            return ApiError.Result(400, "Attendance cannot be taken for a day that has not come yet.");
        lock (store.Gate)
            return Results.Ok(DayOf(store, http.TenantOf(), date.Date));
    }

    /// <summary>E77. Marks the people sent (the office's mark replaces a self-mark) and answers the whole day.</summary>
    private static IResult Mark(MarkAttendanceRequest req, HttpContext http, Store store)
    {
        if (Refused(http, "take attendance") is { } refused)
            return refused;
        var date = req.WorkDate.Date;
        if (date > Ist.Today)
            return ApiError.Result(400, "Attendance cannot be taken for a day that has not come yet.");
        if ((req.Items ?? []).Any(i => !Enum.IsDefined(i.Status)))
            return ApiError.Result(400, "Mark each person present, absent, half day or on leave.");
        var tenant = http.TenantOf();
        lock (store.Gate)
        {
            var staff = store.StaffOf(tenant).ToDictionary(s => s.Id);
            if ((req.Items ?? []).FirstOrDefault(i => !staff.ContainsKey(i.StaffMemberId)) is not null)
                return ApiError.Result(404, "Someone sent is not on the attendance list.");
            foreach (var item in req.Items ?? [])
            {
                var record = store.AttendanceRecords.FirstOrDefault(r => r.StaffMemberId == item.StaffMemberId && r.WorkDate == date);
                if (record is null)
                    store.AttendanceRecords.Add(record = new AttendanceRecord
                    {
                        Id = store.NextId<AttendanceRecord>(), TenantId = tenant, StaffMemberId = item.StaffMemberId, WorkDate = date,
                    });
                (record.Status, record.Source, record.MarkedAt, record.MarkedByUserId) = (item.Status, AttendanceSource.Admin, DateTime.UtcNow, http.Me().User.Id);
                (record.Latitude, record.Longitude, record.DistanceMetres, record.Note) = (null, null, null, Clean(item.Note));
            }
            return Results.Ok(DayOf(store, tenant, date));
        }
    }

    /// <summary>
    /// E78. Each person's month so far: the days of the month up to today, a half day worth half a day worked,
    /// and the days nobody marked.
    /// </summary>
    private static IResult Month(int year, int month, HttpContext http, Store store)
    {
        if (Refused(http, "take attendance") is { } refused)
            return refused;
        if (year is < 2000 or > 2100 || month is < 1 or > 12)
            return ApiError.Result(400, "Pick a month.");
        var first = new DateTime(year, month, 1);
        var days = first > Ist.Today ? 0
            : first.AddMonths(1) > Ist.Today ? Ist.Today.Day : DateTime.DaysInMonth(year, month);
        var tenant = http.TenantOf();
        bool InMonth(AttendanceRecord r) => r.WorkDate >= first && r.WorkDate < first.AddMonths(1);
        lock (store.Gate)
            return Results.Ok(new AttendanceMonthDto(year, month, days, [.. Listed(store, tenant, InMonth).Select(s =>
            {
                var marks = store.AttendanceRecords.Where(r => r.StaffMemberId == s.Id && InMonth(r)).ToList();
                int Count(AttendanceStatus status) => marks.Count(r => r.Status == status);
                return new AttendanceMonthRowDto(s.Id, s.Name, s.StaffType, Count(AttendanceStatus.Present),
                    Count(AttendanceStatus.HalfDay), Count(AttendanceStatus.Absent), Count(AttendanceStatus.Leave),
                    days - marks.Count, Count(AttendanceStatus.Present) + Count(AttendanceStatus.HalfDay) / 2m);
            })]));
    }

    /// <summary>E79. The whole list, those not taken included.</summary>
    private static IResult Staff(HttpContext http, Store store)
    {
        if (Refused(http, "see the attendance list") is { } refused)
            return refused;
        lock (store.Gate)
            return Results.Ok(store.StaffOf(http.TenantOf())
                .Select(s => new StaffMemberDto(s.Id, s.UserId, s.Name, s.PhoneNumber, s.StaffType, s.IsActive)).ToList());
    }

    /// <summary>E80. Adds or changes a person without a login; for one with a login, only whether they are taken.</summary>
    private static IResult SaveStaff(SaveStaffMemberRequest req, HttpContext http, Store store)
    {
        if (Refused(http, "change the attendance list") is { } refused)
            return refused;
        var tenant = http.TenantOf();
        lock (store.Gate)
        {
            var member = req.Id is { } id ? store.StaffOf(tenant).FirstOrDefault(s => s.Id == id) : null;
            if (req.Id is not null && member is null)
                return ApiError.Result(404, "That person was not found.");
            member ??= new StaffMember { TenantId = tenant, CreatedBy = http.Me().User.Id };
            if (member.UserId is null)
            {
                if (Clean(req.Name) is not { } name)
                    return ApiError.Result(400, "Enter the person's name.");
                if (req.StaffType is StaffType.Manager or StaffType.Admin || !Enum.IsDefined(req.StaffType))
                    return ApiError.Result(400, "Managers and administrators join the list with their login.");
                (member.Name, member.PhoneNumber, member.StaffType) = (name, Clean(req.PhoneNumber), req.StaffType);
            }
            member.IsActive = req.IsActive;
            member.UpdatedAt = DateTime.UtcNow;
            if (member.Id == 0)
            {
                member.Id = store.NextId<StaffMember>();
                store.StaffMembers.Add(member);
            }
            return Results.Ok(new { member.Id });
        }
    }

    private static AttendanceSettingsDto SettingsDto(AttendanceSettings s) => new(s.OfficeLatitude, s.OfficeLongitude, s.RadiusMetres);

    /// <summary>E81.</summary>
    private static IResult Settings(HttpContext http, Store store)
    {
        if (Refused(http, "set the office") is { } refused)
            return refused;
        lock (store.Gate)
            return Results.Ok(SettingsDto(store.AttendanceSettingsOf(http.TenantOf())));
    }

    /// <summary>E82. The office position (both or neither) and how near it staff must stand to mark themselves.</summary>
    private static IResult SaveSettings(SaveAttendanceSettingsRequest req, HttpContext http, Store store)
    {
        if (Refused(http, "set the office") is { } refused)
            return refused;
        if (req.OfficeLatitude.HasValue != req.OfficeLongitude.HasValue
            || req.OfficeLatitude is < -90 or > 90 || req.OfficeLongitude is < -180 or > 180)
            return ApiError.Result(400, "The office position is not valid.");
        if (req.RadiusMetres <= 0)
            return ApiError.Result(400, "Enter the distance in metres.");
        lock (store.Gate)
        {
            var settings = store.AttendanceSettingsOf(http.TenantOf());
            (settings.OfficeLatitude, settings.OfficeLongitude, settings.RadiusMetres) = (req.OfficeLatitude, req.OfficeLongitude, req.RadiusMetres);
            settings.UpdatedAt = DateTime.UtcNow;
            return Results.Ok(SettingsDto(settings));
        }
    }

    /// <summary>The caller's own today; the person is found from their login, never from what the phone sends.</summary>
    private static MyAttendanceDto MyDay(Store store, Caller me, out StaffMember member, out AttendanceSettings settings)
    {
        var tenant = me.TenantId ?? 0;
        member = store.StaffOf(tenant).First(s => s.UserId == me.User.Id);
        settings = store.AttendanceSettingsOf(tenant);
        var id = member.Id;
        var r = store.AttendanceRecords.FirstOrDefault(r => r.StaffMemberId == id && r.WorkDate == Ist.Today);
        return new MyAttendanceDto(Ist.Today, r?.Status, r?.Source, r?.MarkedAt, r?.DistanceMetres,
            settings.OfficeLatitude.HasValue && settings.OfficeLongitude.HasValue, settings.RadiusMetres);
    }

    /// <summary>E83.</summary>
    private static MyAttendanceDto Mine(HttpContext http, Store store)
    {
        lock (store.Gate)
            return MyDay(store, http.Me(), out _, out _);
    }

    /// <summary>
    /// E84. Present, when the phone stands within the office radius (Core's <see cref="GeoMath"/>) on a position it
    /// does not report as mocked; otherwise <c>marked = false</c> with the reason.
    /// </summary>
    private static SelfMarkResultDto MarkSelf(SelfMarkRequest req, HttpContext http, Store store)
    {
        var me = http.Me();
        lock (store.Gate)
        {
            var day = MyDay(store, me, out var member, out var settings);
            if (!member.IsActive)
                return new(false, "You are not on the attendance list. Ask the office to add you.", day);
            if (day.Status is { } status)
                return new(false, $"Today is already marked: {status switch { AttendanceStatus.HalfDay => "half day", _ => status.ToString().ToLowerInvariant() }}.", day);
            if (!day.IsOfficeSet)
                return new(false, "The office's location is not set yet, so attendance cannot be marked from the phone.", day);
            if (req.IsMocked)
                return new(false, "Your phone reports a mocked location. Turn off any app that fakes it and try again.", day);
            var distance = GeoMath.DistanceMetres(req.Latitude, req.Longitude, settings.OfficeLatitude!.Value, settings.OfficeLongitude!.Value);
            if (distance > settings.RadiusMetres)
                return new(false, $"You are {Distance(distance)} from the office. Mark yourself present within {settings.RadiusMetres} m of it.", day);
            store.AttendanceRecords.Add(new AttendanceRecord
            {
                Id = store.NextId<AttendanceRecord>(), TenantId = member.TenantId, StaffMemberId = member.Id, WorkDate = Ist.Today,
                Status = AttendanceStatus.Present, Source = AttendanceSource.Self, MarkedAt = DateTime.UtcNow,
                MarkedByUserId = me.User.Id, Latitude = req.Latitude, Longitude = req.Longitude, DistanceMetres = distance,
            });
            return new(true, $"Marked present, {Distance(distance)} from the office.", MyDay(store, me, out _, out _));
        }
    }
}
