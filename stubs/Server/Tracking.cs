// Stand-in for the SalesPortal REST API: where the team is, one person's trail and activity, and the reports with their PDF and Excel files (contract E64, E104-E107, field/admin/staff/{id}/trail).
using System.Globalization;
using MiniExcelLibs;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Features;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;

namespace SalesPortal.Server;

/// <summary>A report's filters as the report screen sends them; <c>kind</c> is the app's name for the report, in the path.</summary>
public record ReportParams(string Kind, DateTime? From, DateTime? To, int? ShopId, int? SalespersonId, int? RouteId, string? Search,
    string? View, int? Take, string? Format);

public sealed partial class Store
{
    /// <summary>
    /// A tenant's pings within its retention (E108's days, today included); older ones are deleted here, as the nightly
    /// cleanup would. Hold <see cref="Gate"/>.
    /// </summary>
    public List<LocationPing> PingsOf(int tenantId)
    {
        var kept = Ist.Today.AddDays(1 - FieldSettingsOf(tenantId).LocationPingRetentionDays);
        Pings.RemoveAll(p => p.TenantId == tenantId && p.RecordedAt.ToIst().Date < kept);
        return [.. Pings.Where(p => p.TenantId == tenantId)];
    }
}

public static class TrackingApi
{
    public static void MapTracking(this IEndpointRouteBuilder api)
    {
        var signedIn = api.SignedIn();
        signedIn.MapGet("field/admin/staff/live", Live);
        signedIn.MapGet("field/admin/staff/{id:int}/trail", Trail);
        signedIn.MapGet("field/admin/staff/{id:int}/activity", Activity);
        signedIn.MapGet("field/reports/options", Options);
        signedIn.MapGet("field/reports/{kind}", Report);
        signedIn.MapGet("field/reports/{kind}/download", Download);
    }

    private static bool IsField(Caller me) => me.User.Role is UserRole.SalesPerson or UserRole.DeliveryPerson;

    private static IResult? NotOffice(Caller me) =>
        IsField(me) ? ApiError.Result(403, "Only the office can see where the team is and what it did.") : null;

    /// <summary>Someone of the caller's tenant, switched off or not; null once they are deleted.</summary>
    private static UserAccount? PersonOf(Store store, Caller me, int id) =>
        store.Users.FirstOrDefault(u => u.Id == id && !u.IsDeleted && u.TenantId == me.TenantId);

    /// <summary>Whether a person's phone is recorded: the tenant's switch, then their own (role default or exception).</summary>
    private static bool Tracked(Store store, UserAccount person) =>
        store.FieldSettingsOf(person.TenantId ?? 0).TrackingEnabled
        && FeaturesApi.EffectiveKeys(store, person).Contains("location_tracking");

    /// <summary>
    /// E107. Each active person in the roles a client configures, with their last ping kept and where it was (at a
    /// shop or the office); people who never reported come without a position. The phone rates freshness against
    /// <c>asOf</c> and the interval.
    /// </summary>
    private static IResult Live(HttpContext http, Store store)
    {
        var me = http.Me();
        if (NotOffice(me) is { } refused)
            return refused;
        var tenant = me.TenantId ?? 0;
        lock (store.Gate)
        {
            var settings = store.FieldSettingsOf(tenant);
            var last = store.PingsOf(tenant).GroupBy(p => p.UserId).ToDictionary(g => g.Key, g => g.MaxBy(p => p.RecordedAt)!);
            return Results.Ok(new LiveStaffBoardDto(settings.TrackingEnabled, settings.PingIntervalSeconds, DateTime.UtcNow,
                [.. store.Users.Where(u => !u.IsDeleted && u.IsActive && u.TenantId == tenant && FeatureCatalog.IsConfigurableRole(u.Role))
                    .OrderBy(u => u.FullName)
                    .Select(u => last.GetValueOrDefault(u.Id) is { } p
                        ? new LiveStaffPositionDto(u.Id, u.FullName, u.Role, p.Latitude, p.Longitude, p.RecordedAt, p.AccuracyMetres,
                            p.BatteryPercent, FieldDayApi.PlaceAt(store, tenant, p.Latitude, p.Longitude))
                        : new LiveStaffPositionDto(u.Id, u.FullName, u.Role, null, null, null, null, null, null))]));
        }
    }

    /// <summary>
    /// One person's IST day: the pings kept for it in time order, and the stops they made where the phone gave a
    /// position (check-in and out, orders, no-sale visits, shops registered). No body once the person is gone.
    /// </summary>
    private static IResult Trail(int id, DateTime? date, HttpContext http, Store store)
    {
        var me = http.Me();
        if (NotOffice(me) is { } refused)
            return refused;
        var day = (date ?? Ist.Today).Date;
        lock (store.Gate)
        {
            if (PersonOf(store, me, id) is not { } person)
                return Results.NoContent();
            var points = store.PingsOf(me.TenantId ?? 0).Where(p => p.UserId == id && p.RecordedAt.ToIst().Date == day)
                .OrderBy(p => p.RecordedAt).Select(p => new TrailPointDto(p.Latitude, p.Longitude, p.RecordedAt, p.AccuracyMetres));
            var stops = Entries(store, person, day, day).Where(e => e.Latitude is not null && e.Longitude is not null)
                .OrderBy(e => e.At).Select(e => new TrailStopDto(e.Kind, e.Title, e.Latitude!.Value, e.Longitude!.Value, e.At));
            return Results.Ok(new StaffTrailDto(person.Id, person.FullName, day, Tracked(store, person), [.. points], [.. stops]));
        }
    }

    /// <summary>
    /// E64. What a person did over the last <c>days</c> IST days, today included, newest first, with its totals:
    /// orders (cancelled ones listed, not counted), visits, shops, deliveries, money collected and returns; a day
    /// counts as active when anything was done or a ping came. No body once the person is gone.
    /// </summary>
    private static IResult Activity(int id, int? days, HttpContext http, Store store)
    {
        var me = http.Me();
        if (NotOffice(me) is { } refused)
            return refused;
        var span = Math.Clamp(days ?? 7, 1, 90);
        var from = Ist.Today.AddDays(1 - span);
        lock (store.Gate)
        {
            if (PersonOf(store, me, id) is not { } person)
                return Results.NoContent();
            var entries = Entries(store, person, from, Ist.Today);
            var taken = store.Orders.Where(o => o.PlacedByUserId == id && o.Status != FieldOrderStatus.Cancelled
                && o.PlacedAt.ToIst().Date >= from).ToList();
            int Count(string kind) => entries.Count(e => e.Kind == kind);
            var active = entries.Select(e => e.At).Concat(store.PingsOf(me.TenantId ?? 0).Where(p => p.UserId == id).Select(p => p.RecordedAt))
                .Select(at => at.ToIst().Date).Where(d => d >= from && d <= Ist.Today).Distinct().Count();
            return Results.Ok(new StaffActivityDto(person.Id, person.FullName, person.Role,
                DateTime.SpecifyKind(from - Ist.Offset, DateTimeKind.Utc), DateTime.UtcNow, span,
                new StaffActivitySummaryDto(taken.Count, taken.Sum(o => o.TotalAmount), Count("Shop"), Count("Delivery"),
                    entries.Where(e => e.Kind == "Payment").Sum(e => e.Amount ?? 0m), Count("Return"), Count("Visit"), active),
                [.. entries.OrderByDescending(e => e.At)]));
        }
    }

    public static string ReasonLabel(VisitNoSaleReason reason) => reason switch
    {
        VisitNoSaleReason.ShopClosed => "Shop closed",
        VisitNoSaleReason.OwnerUnavailable => "Owner not available",
        VisitNoSaleReason.StockSufficient => "Still has enough stock",
        VisitNoSaleReason.PriceOrCredit => "Price or credit issue",
        VisitNoSaleReason.WillOrderLater => "Will order later",
        _ => "Something else",
    };

    public static string ModeLabel(PaymentMode mode) => mode switch
    {
        PaymentMode.Upi => "UPI",
        PaymentMode.Online => "Bank transfer",
        _ => mode.ToString(),
    };

    /// <summary>
    /// Everything a person did from one IST day to another (both included), one entry each: the timeline's rows, and
    /// the trail's stops where a position came with it. Deliveries are the ones the deliveries area marks done by them
    /// (<see cref="Store.DeliveryOf"/>), on their day. Hold <see cref="Store.Gate"/>.
    /// </summary>
    private static List<StaffActivityEntryDto> Entries(Store store, UserAccount person, DateTime from, DateTime to)
    {
        bool In(DateTime at) => at.ToIst().Date >= from && at.ToIst().Date <= to;
        string ShopName(int id) => store.Shops.FirstOrDefault(s => s.Id == id)?.ShopName ?? "a shop";
        var id = person.Id;
        var orders = store.Orders.Where(o => o.TenantId == person.TenantId).ToList();
        return
        [
            .. store.DayCheckIns.Where(d => d.UserId == id && In(d.CheckedInAt)).Select(d => new StaffActivityEntryDto("Day", d.CheckedInAt,
                "Checked in", d.CheckedInPlaceName, null, d.CheckedInLatitude, d.CheckedInLongitude)),
            .. store.DayCheckIns.Where(d => d.UserId == id && d.CheckedOutAt is { } at && In(at)).Select(d => new StaffActivityEntryDto("Day",
                d.CheckedOutAt!.Value, "Checked out", d.CheckedOutPlaceName, null, d.CheckedOutLatitude, d.CheckedOutLongitude)),
            .. orders.Where(o => o.PlacedByUserId == id && In(o.PlacedAt)).Select(o => new StaffActivityEntryDto("Order", o.PlacedAt,
                $"Order {o.OrderNumber} at {ShopName(o.ShopId)}", o.Status == FieldOrderStatus.Cancelled ? "Cancelled"
                    : o.Items.Count == 1 ? "1 line" : $"{o.Items.Count} lines", o.TotalAmount, o.Latitude, o.Longitude)),
            .. store.Visits.Where(v => v.UserId == id && In(v.At)).Select(v => new StaffActivityEntryDto("Visit", v.At,
                $"No order at {ShopName(v.ShopId)}", v.Note is null ? ReasonLabel(v.Reason) : $"{ReasonLabel(v.Reason)}: {v.Note}", null,
                v.Latitude, v.Longitude)),
            .. store.Shops.Where(s => s.RegisteredByUserId == id && In(s.CreatedAt)).Select(s => new StaffActivityEntryDto("Shop", s.CreatedAt,
                $"Registered {s.ShopName}", s.ApprovalStatus == ShopApprovalStatus.Pending ? "Waiting for approval" : s.ApprovalStatus.ToString(),
                null, s.Latitude, s.Longitude)),
            .. orders.Select(o => (Order: o, Delivery: store.DeliveryOf(o)))
                .Where(x => x.Delivery is { Status: DeliveryStatus.Delivered or DeliveryStatus.PartiallyDelivered } d
                    && d.DeliveryPersonUserId == id && In(d.ScheduledDate))
                .Select(x => new StaffActivityEntryDto("Delivery", x.Delivery!.ScheduledDate, $"Delivered {x.Order.OrderNumber} to {ShopName(x.Order.ShopId)}",
                    x.Delivery.Status == DeliveryStatus.Delivered ? "In full" : "In part", x.Order.TotalAmount, null, null)),
            .. store.Receipts.Where(r => r.ReceivedByUserId == id && !r.IsVoided && In(r.ReceivedAt)).Select(r => new StaffActivityEntryDto("Payment",
                r.ReceivedAt, $"Collected from {ShopName(r.ShopId)}", $"{ModeLabel(r.Mode)} · {(r.Source == CollectionSource.Door ? "at the door" : "at the office")}",
                r.Amount, null, null)),
            .. store.ReturnNotes.Where(n => n.CreatedBy == id && In(n.ReturnedAt)).Select(n => new StaffActivityEntryDto("Return", n.ReturnedAt,
                $"Return from {ShopName(n.ShopId)}", n.Status.ToString(), n.TotalAmount, null, null)),
        ];
    }

    // ---- Reports (E104-E106)

    /// <summary>E104. The pickers: the field see only themselves and cannot choose a salesperson.</summary>
    private static async Task<ReportFilterOptions> Options(HttpContext http, Store store)
    {
        var me = http.Me();
        return await new StoreReports(store).GetFilterOptionsAsync(me.TenantId ?? 0, IsField(me) ? me.User.Id : null, http.RequestAborted);
    }

    /// <summary>The report asked for and its query, or why it cannot be made. The field's reports are of their own work.</summary>
    private static IResult? Prepare(ReportParams p, Caller me, int take, out ReportKind kind, out ReportQuery query)
    {
        query = null!;
        if (!Enum.TryParse(p.Kind, true, out kind) || !Enum.IsDefined(kind))
            return ApiError.Result(404, $"There is no report called {p.Kind}.");
        if (p.From is { } from && p.To is { } to && to.Date < from.Date)
            return ApiError.Result(400, $"The range ends ({to:d MMM yyyy}) before it starts ({from:d MMM yyyy}): pick an end on or after the start.");
        query = new ReportQuery(p.From?.Date, p.To?.Date, IsField(me) ? me.User.Id : p.SalespersonId, p.ShopId, p.RouteId, null,
            string.IsNullOrWhiteSpace(p.Search) ? null : p.Search.Trim(),
            string.Equals(p.View, nameof(ReportView.Summary), StringComparison.OrdinalIgnoreCase) ? ReportView.Summary : ReportView.Detail,
            Math.Clamp(p.Take ?? take, 1, 20000));
        return null;
    }

    /// <summary>E105. The table the report screen lists.</summary>
    private static async Task<IResult> Report([AsParameters] ReportParams p, HttpContext http, Store store)
    {
        var me = http.Me();
        if (Prepare(p, me, 500, out var kind, out var query) is { } refused)
            return refused;
        return Results.Ok(await new StoreReports(store).BuildAsync(me.TenantId ?? 0, kind, query, http.RequestAborted));
    }

    /// <summary>E106. The same rows as a PDF or an Excel workbook.</summary>
    private static async Task<IResult> Download([AsParameters] ReportParams p, HttpContext http, Store store)
    {
        var me = http.Me();
        if (Prepare(p, me, 20000, out var kind, out var query) is { } refused)
            return refused;
        if (!Enum.TryParse<ReportFormat>(p.Format ?? nameof(ReportFormat.Pdf), true, out var format) || !Enum.IsDefined(format))
            return ApiError.Result(400, $"A report downloads as Pdf or Excel, not {p.Format}.");
        var reports = new StoreReports(store);
        var table = await reports.BuildAsync(me.TenantId ?? 0, kind, query, http.RequestAborted);
        var (bytes, contentType, extension) = reports.Render(table, format);
        return Results.File(bytes, contentType, $"{table.Title.ToLowerInvariant().Replace(' ', '-')}-{Ist.Today:yyyyMMdd}.{extension}");
    }
}

/// <summary>
/// Core's <see cref="IReportService"/> over the store: each report is built as a table from what is kept (orders,
/// receipts, visits), and the files are drawn from that same table: the PDF by PDFsharp, the workbook by MiniExcel.
/// </summary>
public sealed class StoreReports(Store store) : IReportService
{
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    // PDFsharp has no fonts of its own on Linux; its fail-safe resolver serves the Segoe WP faces it ships.
    static StoreReports() => GlobalFontSettings.FontResolver = new FailsafeFontResolver();

    public Task<ReportFilterOptions> GetFilterOptionsAsync(int tenantId, int? salespersonId, CancellationToken ct)
    {
        lock (store.Gate)
            return Task.FromResult(new ReportFilterOptions(
                [.. store.Shops.Where(s => s.TenantId == tenantId && !s.IsDeleted).OrderBy(s => s.ShopName).Select(s => new ReportOption(s.Id, s.ShopName))],
                [.. store.Routes.Where(r => r.TenantId == tenantId && !r.IsDeleted).OrderBy(r => r.Name).Select(r => new ReportOption(r.Id, r.Name))],
                [.. store.Users.Where(u => u.TenantId == tenantId && !u.IsDeleted && FeatureCatalog.IsConfigurableRole(u.Role)
                        && (salespersonId is null || u.Id == salespersonId))
                    .OrderBy(u => u.FullName).Select(u => new ReportOption(u.Id, u.FullName))],
                salespersonId is null));
    }

    public Task<ReportTable> BuildAsync(int tenantId, ReportKind kind, ReportQuery query, CancellationToken ct)
    {
        lock (store.Gate)
        {
            var scope = new Scope(store, tenantId, query);
            return Task.FromResult(kind switch
            {
                ReportKind.Collections => Collections(scope),
                ReportKind.Visits => Visits(scope),
                ReportKind.SkuMovement => Products(scope),
                _ => query.View == ReportView.Summary ? OrdersSummary(scope) : Orders(scope),
            });
        }
    }

    /// <summary>What the filters let through, and the names rows are read by. Built holding <see cref="Store.Gate"/>.</summary>
    private sealed class Scope(Store store, int tenantId, ReportQuery query)
    {
        public ReportQuery Query => query;

        public List<ShopOrder> Orders { get; } = [.. store.Orders.Where(o => o.TenantId == tenantId && o.Status != FieldOrderStatus.Cancelled)
            .OrderBy(o => o.PlacedAt)];
        public List<ShopReceipt> Receipts { get; } = [.. store.Receipts.Where(r => r.TenantId == tenantId && !r.IsVoided).OrderBy(r => r.ReceivedAt)];
        public List<FieldVisit> Visits { get; } = [.. store.Visits.Where(v => v.TenantId == tenantId).OrderBy(v => v.At)];

        /// <summary>On an IST day in the range, at the shop (and on the beat) chosen, by the person chosen.</summary>
        public bool Keeps(DateTime at, int shopId, int? userId) =>
            (query.From is null || at.ToIst().Date >= query.From) && (query.To is null || at.ToIst().Date <= query.To)
            && (query.ShopId is null || shopId == query.ShopId) && (query.SalespersonId is null || userId == query.SalespersonId)
            && (query.RouteId is null || store.Routes.Any(r => r.Id == query.RouteId && r.Shops.Any(s => s.ShopId == shopId)));

        /// <summary>The search, on any of the row's words.</summary>
        public bool Finds(params string?[] texts) =>
            query.Search is null || texts.Any(t => t?.Contains(query.Search, StringComparison.OrdinalIgnoreCase) == true);

        public string Shop(int id) => store.Shops.FirstOrDefault(s => s.Id == id)?.ShopName ?? "";
        public string Person(int? id) => store.Users.FirstOrDefault(u => u.Id == id)?.FullName ?? "";
        public string Beat(int shopId) => store.Routes.Where(r => r.TenantId == tenantId && !r.IsDeleted && r.Shops.Any(s => s.ShopId == shopId))
            .Select(r => r.Name).FirstOrDefault() ?? "";

        public string Subtitle(string? view = null)
        {
            var parts = new List<string?>
            {
                view,
                query.From is null && query.To is null ? "All dates"
                    : $"{query.From?.ToString("d MMM yyyy", Invariant) ?? "the start"} to {query.To?.ToString("d MMM yyyy", Invariant) ?? "today"}",
                query.ShopId is { } shop ? Shop(shop) : null,
                query.RouteId is { } route ? store.Routes.FirstOrDefault(r => r.Id == route)?.Name : null,
                query.SalespersonId is { } person ? Person(person) : null,
                query.Search is null ? null : $"\"{query.Search}\"",
            };
            return string.Join(" · ", parts.Where(p => !string.IsNullOrEmpty(p)));
        }
    }

    private static string Money(decimal amount) => amount.ToString("N2", Invariant);
    private static string When(DateTime utc) => utc.ToIst().ToString("d MMM yyyy HH:mm", Invariant);
    private static ReportColumn Text(string header, float width = 1f) => new(header, ReportAlign.Left, width);
    private static ReportColumn Number(string header, float width = 0.7f) => new(header, ReportAlign.Right, width, true);

    /// <summary>A row whose numeric columns carry their number too, for the workbook's cells.</summary>
    private static ReportRow Row(IReadOnlyList<ReportColumn> columns, params object[] values) => new(
        [.. values.Select(v => v switch { decimal d => Money(d), int i => i.ToString(Invariant), double x => x.ToString("0.##", Invariant), _ => v?.ToString() ?? "" })],
        [.. values.Select((v, i) => columns[i].Numeric ? v switch { decimal d => (double)d, int n => n, double x => x, _ => (double?)null } : null)]);

    /// <summary>One section of the rows kept, at most the query's take of them, with a totals row when given.</summary>
    private static ReportSection Section(string? heading, ReportColumn[] columns, List<ReportRow> rows, int take, int subtitleColumn = 1,
        object[]? totals = null) =>
        new(heading!, columns, [.. rows.Take(take)], 0, subtitleColumn, totals is null ? null : Row(columns, totals), rows.Count > take);

    private static ReportTable Orders(Scope s)
    {
        var orders = s.Orders.Where(o => s.Keeps(o.PlacedAt, o.ShopId, o.PlacedByUserId)
            && s.Finds(o.OrderNumber, s.Shop(o.ShopId), s.Person(o.PlacedByUserId), s.Beat(o.ShopId))).ToList();
        ReportColumn[] columns = [Text("Shop", 1.6f), Text("Order"), Text("Date", 1.2f), Text("Salesperson"), Text("Status", 0.8f),
            Text("Beat"), Number("Lines", 0.5f), Number("Amount")];
        var rows = orders.Select(o => Row(columns, s.Shop(o.ShopId), o.OrderNumber, When(o.PlacedAt), s.Person(o.PlacedByUserId),
            o.Status.ToString(), s.Beat(o.ShopId), o.Items.Count, o.TotalAmount)).ToList();
        var total = orders.Sum(o => o.TotalAmount);
        return new(ReportKind.Orders, "Orders", s.Subtitle(), OrderFigures(orders),
            [Section(null, columns, rows, s.Query.Take, 1, ["Total", "", "", "", "", "", orders.Sum(o => o.Items.Count), total])]);
    }

    private static List<ReportSummary> OrderFigures(List<ShopOrder> orders) =>
    [
        new("Orders", orders.Count.ToString(Invariant)),
        new("Value", Money(orders.Sum(o => o.TotalAmount))),
        new("Shops", orders.Select(o => o.ShopId).Distinct().Count().ToString(Invariant)),
        new("Average order", Money(orders.Count == 0 ? 0m : Math.Round(orders.Average(o => o.TotalAmount), 2))),
    ];

    /// <summary>The orders totalled by who took them and by IST day.</summary>
    private static ReportTable OrdersSummary(Scope s)
    {
        var orders = s.Orders.Where(o => s.Keeps(o.PlacedAt, o.ShopId, o.PlacedByUserId)
            && s.Finds(o.OrderNumber, s.Shop(o.ShopId), s.Person(o.PlacedByUserId), s.Beat(o.ShopId))).ToList();
        ReportColumn[] byPerson = [Text("Salesperson", 1.6f), Number("Orders"), Number("Shops"), Number("Value")];
        ReportColumn[] byDay = [Text("Day", 1.6f), Number("Orders"), Number("Value")];
        var people = orders.GroupBy(o => s.Person(o.PlacedByUserId)).OrderByDescending(g => g.Sum(o => o.TotalAmount))
            .Select(g => Row(byPerson, g.Key, g.Count(), g.Select(o => o.ShopId).Distinct().Count(), g.Sum(o => o.TotalAmount))).ToList();
        var days = orders.GroupBy(o => o.PlacedAt.ToIst().Date).OrderBy(g => g.Key)
            .Select(g => Row(byDay, g.Key.ToString("ddd d MMM yyyy", Invariant), g.Count(), g.Sum(o => o.TotalAmount))).ToList();
        var total = orders.Sum(o => o.TotalAmount);
        return new(ReportKind.Orders, "Orders", s.Subtitle("Summary"), OrderFigures(orders),
        [
            Section("By salesperson", byPerson, people, s.Query.Take, -1, ["Total", orders.Count, orders.Select(o => o.ShopId).Distinct().Count(), total]),
            Section("By day", byDay, days, s.Query.Take, -1, ["Total", orders.Count, total]),
        ]);
    }

    private static ReportTable Collections(Scope s)
    {
        var orders = s.Orders.Where(o => s.Keeps(o.PlacedAt, o.ShopId, o.PlacedByUserId)
            && s.Finds(o.OrderNumber, s.Shop(o.ShopId), s.Person(o.PlacedByUserId))).ToList();
        var receipts = s.Receipts.Where(r => s.Keeps(r.ReceivedAt, r.ShopId, r.ReceivedByUserId)
            && s.Finds(s.Shop(r.ShopId), s.Person(r.ReceivedByUserId), r.ReferenceNumber, TrackingApi.ModeLabel(r.Mode))).ToList();
        ReportColumn[] orderColumns = [Text("Shop", 1.6f), Text("Order"), Text("Date", 1.2f), Text("Salesperson"), Number("Amount")];
        ReportColumn[] receiptColumns = [Text("Shop", 1.6f), Text("Mode", 0.8f), Text("Date", 1.2f), Text("Collected by"), Text("Where", 0.7f),
            Text("Reference"), Number("Amount")];
        var ordered = orders.Sum(o => o.TotalAmount);
        var collected = receipts.Sum(r => r.Amount);
        return new(ReportKind.Collections, "Orders and collections", s.Subtitle(),
        [
            new("Ordered", Money(ordered)),
            new("Collected", Money(collected)),
            new("Receipts", receipts.Count.ToString(Invariant)),
            .. receipts.GroupBy(r => TrackingApi.ModeLabel(r.Mode)).OrderBy(g => g.Key).Select(g => new ReportSummary(g.Key, Money(g.Sum(r => r.Amount)))),
        ],
        [
            Section("Orders", orderColumns, [.. orders.Select(o => Row(orderColumns, s.Shop(o.ShopId), o.OrderNumber, When(o.PlacedAt),
                s.Person(o.PlacedByUserId), o.TotalAmount))], s.Query.Take, 1, ["Total", "", "", "", ordered]),
            Section("Collections", receiptColumns, [.. receipts.Select(r => Row(receiptColumns, s.Shop(r.ShopId), TrackingApi.ModeLabel(r.Mode),
                When(r.ReceivedAt), s.Person(r.ReceivedByUserId), r.Source == CollectionSource.Door ? "Door" : "Office",
                r.ReferenceNumber ?? "", r.Amount))], s.Query.Take, 1, ["Total", "", "", "", "", "", collected]),
        ]);
    }

    /// <summary>Every call: the orders taken and the visits that ended without one, and why those did.</summary>
    private static ReportTable Visits(Scope s)
    {
        var calls = s.Orders.Where(o => s.Keeps(o.PlacedAt, o.ShopId, o.PlacedByUserId))
            .Select(o => (At: o.PlacedAt, o.ShopId, UserId: o.PlacedByUserId, Outcome: $"Order {o.OrderNumber}", Reason: (string?)null, Value: (decimal?)o.TotalAmount))
            .Concat(s.Visits.Where(v => s.Keeps(v.At, v.ShopId, v.UserId))
                .Select(v => (v.At, v.ShopId, v.UserId, Outcome: "No order", Reason: (string?)TrackingApi.ReasonLabel(v.Reason), Value: (decimal?)null)))
            .Where(c => s.Finds(s.Shop(c.ShopId), s.Person(c.UserId), s.Beat(c.ShopId), c.Outcome, c.Reason))
            .OrderBy(c => c.At).ToList();
        ReportColumn[] columns = [Text("Shop", 1.6f), Text("Outcome"), Text("Date", 1.2f), Text("Salesperson"), Text("Reason", 1.2f), Text("Beat"),
            Number("Value")];
        ReportColumn[] reasonColumns = [Text("Reason", 1.6f), Number("Calls")];
        var noSale = calls.Where(c => c.Reason is not null).ToList();
        var withOrder = calls.Count - noSale.Count;
        return new(ReportKind.Visits, "Visits", s.Subtitle(),
        [
            new("Calls", calls.Count.ToString(Invariant)),
            new("With an order", withOrder.ToString(Invariant)),
            new("No order", noSale.Count.ToString(Invariant)),
            new("Strike rate", calls.Count == 0 ? "-" : $"{100 * withOrder / calls.Count}%"),
        ],
        [
            Section("Calls", columns, [.. calls.Select(c => Row(columns, s.Shop(c.ShopId), c.Outcome, When(c.At), s.Person(c.UserId), c.Reason ?? "",
                s.Beat(c.ShopId), c.Value))], s.Query.Take, 1, ["Total", "", "", "", "", "", calls.Sum(c => c.Value)]),
            Section("Why there was no order", reasonColumns, [.. noSale.GroupBy(c => c.Reason!).OrderByDescending(g => g.Count())
                .Select(g => Row(reasonColumns, g.Key, g.Count()))], s.Query.Take, -1, ["Total", noSale.Count]),
        ]);
    }

    /// <summary>What moved on the orders, by product and pack, biggest value first.</summary>
    private static ReportTable Products(Scope s)
    {
        var lines = s.Orders.Where(o => s.Keeps(o.PlacedAt, o.ShopId, o.PlacedByUserId)).SelectMany(o => o.Items.Select(i => (Order: o, Item: i)))
            .Where(x => s.Finds(x.Item.ProductName, x.Item.VariantLabel, x.Item.Sku, s.Shop(x.Order.ShopId))).ToList();
        ReportColumn[] columns = [Text("Product", 1.6f), Text("Pack"), Text("SKU"), Number("Orders"), Number("Quantity"), Number("Value")];
        var rows = lines.GroupBy(x => (x.Item.ProductName, x.Item.VariantLabel, x.Item.Sku))
            .Select(g => (g.Key, Orders: g.Select(x => x.Order.Id).Distinct().Count(), Quantity: g.Sum(x => x.Item.Quantity), Value: g.Sum(x => x.Item.LineTotal)))
            .OrderByDescending(g => g.Value).ToList();
        var quantity = rows.Sum(r => r.Quantity);
        var value = rows.Sum(r => r.Value);
        return new(ReportKind.SkuMovement, "Products", s.Subtitle(),
        [
            new("Products", rows.Count.ToString(Invariant)),
            new("Quantity", quantity.ToString("0.##", Invariant)),
            new("Value", Money(value)),
        ],
        [
            Section(null, columns, [.. rows.Select(r => Row(columns, r.Key.ProductName, r.Key.VariantLabel ?? "", r.Key.Sku, r.Orders,
                (double)r.Quantity, r.Value))], s.Query.Take, 1, ["Total", "", "", lines.Select(x => x.Order.Id).Distinct().Count(), (double)quantity, value]),
        ]);
    }

    // ---- Files

    public (byte[] Bytes, string ContentType, string Extension) Render(ReportTable table, ReportFormat format) => format == ReportFormat.Excel
        ? (Workbook(table), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "xlsx")
        : (Pdf(table), "application/pdf", "pdf");

    private static string Cell(ReportRow row, int i) => i < row.Cells.Count ? row.Cells[i] : "";

    /// <summary>One sheet a section: the headers, the rows and the totals, numbers as numbers.</summary>
    private static byte[] Workbook(ReportTable table)
    {
        var sheets = new Dictionary<string, object>();
        foreach (var section in table.Sections)
        {
            object Value(ReportRow row, int i) => row.Numbers is { } numbers && i < numbers.Count && numbers[i] is { } n ? n : Cell(row, i);
            var name = new string([.. (section.Heading ?? table.Title).Where(c => !"[]:*?/\\".Contains(c))]);
            name = name[..Math.Min(name.Length, 28)];
            sheets[sheets.ContainsKey(name) ? $"{name} {sheets.Count + 1}" : name] =
                new[] { section.Columns.Select((c, i) => (Key: $"C{i}", Value: (object)c.Header)).ToDictionary(x => x.Key, x => x.Value) }
                    .Concat(section.Rows.Concat(section.TotalsRow is { } totals ? [totals] : Array.Empty<ReportRow>())
                        .Select(row => section.Columns.Select((_, i) => (Key: $"C{i}", Value: Value(row, i))).ToDictionary(x => x.Key, x => x.Value)))
                    .ToList();
        }
        using var stream = new MemoryStream();
        stream.SaveAs(sheets, printHeader: false);
        return stream.ToArray();
    }

    /// <summary>A landscape A4 document: the title, the filters, the headline figures, then each section's table, page after page.</summary>
    private static byte[] Pdf(ReportTable table)
    {
        const double margin = 36, line = 13;
        var document = new PdfDocument();
        document.Info.Title = table.Title;
        XFont heading = new("Arial", 15, XFontStyleEx.Bold), bold = new("Arial", 8.5, XFontStyleEx.Bold), plain = new("Arial", 8.5);
        XGraphics page = null!;
        double y = 0, width = 0, bottom = 0;
        void NewPage()
        {
            var sheet = document.AddPage();
            sheet.Size = PdfSharp.PageSize.A4;
            sheet.Orientation = PdfSharp.PageOrientation.Landscape;
            page?.Dispose();
            page = XGraphics.FromPdfPage(sheet);
            (y, width, bottom) = (margin, sheet.Width.Point - 2 * margin, sheet.Height.Point - margin);
        }
        void Write(string text, XFont font, double x, double w, XStringFormat align)
        {
            while (text.Length > 1 && page.MeasureString(text, font).Width > w - 4)
                text = text[..^2] + "…";
            page.DrawString(text, font, XBrushes.Black, new XRect(x + 2, y, w - 4, line), align);
        }
        void Line(string text, XFont font)
        {
            if (y + line > bottom) NewPage();
            Write(text, font, margin, width, XStringFormats.TopLeft);
            y += font.Size + 6;
        }

        NewPage();
        Line(table.Title, heading);
        Line(table.Subtitle, plain);
        Line(string.Join("    ", table.Summary.Select(s => $"{s.Label}: {s.Value}")), bold);
        foreach (var section in table.Sections)
        {
            y += line / 2;
            if (!string.IsNullOrEmpty(section.Heading))
                Line(section.Heading, bold);
            var share = section.Columns.Sum(c => c.Width);
            var lefts = section.Columns.Select((_, i) => margin + width * section.Columns.Take(i).Sum(c => c.Width) / share).ToList();
            void Row(IReadOnlyList<string> cells, XFont font)
            {
                if (y + line > bottom) NewPage();
                for (var i = 0; i < section.Columns.Count; i++)
                    Write(i < cells.Count ? cells[i] : "", font, lefts[i], width * section.Columns[i].Width / share,
                        section.Columns[i].Align == ReportAlign.Right ? XStringFormats.TopRight
                            : section.Columns[i].Align == ReportAlign.Centre ? XStringFormats.TopCenter : XStringFormats.TopLeft);
                y += line;
            }
            Row([.. section.Columns.Select(c => c.Header)], bold);
            page.DrawLine(XPens.Gray, margin, y - 1, margin + width, y - 1);
            foreach (var row in section.Rows)
                Row(row.Cells, plain);
            if (section.Rows.Count == 0)
                Line("Nothing matched these filters.", plain);
            if (section.TotalsRow is { } totals)
            {
                page.DrawLine(XPens.Gray, margin, y, margin + width, y);
                Row(totals.Cells, bold);
            }
            if (section.Truncated)
                Line("More rows matched than the file holds.", plain);
        }
        page.Dispose();
        using var stream = new MemoryStream();
        document.Save(stream);
        return stream.ToArray();
    }
}
