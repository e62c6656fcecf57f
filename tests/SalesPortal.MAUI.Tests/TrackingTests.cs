/*
 * Tests the office's view of field staff (live map, one person's trail, tracking switches,
 * activity timeline and reports) end to end. Each test seeds the app's in-memory Store, launches
 * and signs in, opens a Shell route, then checks both view-model state and on-screen text. Seeding
 * goes through Add, so every write holds the store's Gate lock. Timestamps come from IstAt, so
 * that day boundaries fall on IST days. TrackingRuleTests checks the freshness thresholds
 * directly, without the app.
 */
using System.IO.Compression;
using System.Text;
using Maui.StandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;
using SalesPortal.Server;
using static SalesPortal.MAUI.Tests.AppFixture;

namespace SalesPortal.MAUI.Tests;

/// <summary>The office following the team: where everyone is, one person's day, tracking, activity and the reports.</summary>
[Collection(AppCollection.Name)]
public class TrackingTests(AppFixture app)
{
    /// <summary>
    /// Shared coordinates for seeded shops, orders, visits and pings; pings vary only the latitude,
    /// so a test can tell positions apart by that one value.
    /// </summary>
    private const double Lat = 18.5204, Lng = 73.8567;

    /// <summary>An IST wall-clock time on a day relative to today, as the UTC instant the server keeps.</summary>
    private static DateTime IstAt(int days, double hours) => DateTime.SpecifyKind(Ist.Today.AddDays(days).AddHours(hours) - Ist.Offset, DateTimeKind.Utc);

    /// <summary>
    /// Runs make against the store while holding app.Store.Gate and returns its result. Helpers
    /// that only write return 0 because the callback must yield a value; the orders test also uses
    /// it to read a shop id under the same lock.
    /// </summary>
    private T Add<T>(Func<Store, T> make)
    {
        lock (app.Store.Gate)
            return make(app.Store);
    }

    /// <summary>
    /// Adds an approved shop for tenant 1 at the shared coordinates and returns its new id.
    /// </summary>
    private int Shop(string name) => Add(s =>
    {
        var shop = new FieldShop { Id = s.NextId<FieldShop>(), TenantId = 1, ShopName = name, ApprovalStatus = ShopApprovalStatus.Approved, Latitude = Lat, Longitude = Lng };
        s.Shops.Add(shop);
        return shop.Id;
    });

    /// <summary>
    /// Records one location ping for the user at the given latitude and UTC time, with 10 m
    /// accuracy.
    /// </summary>
    private void Ping(int user, double lat, DateTime at) => Add(s =>
    {
        s.Pings.Add(new LocationPing { Id = s.NextId<LocationPing>(), TenantId = 1, UserId = user, Latitude = lat, Longitude = Lng, RecordedAt = at, AccuracyMetres = 10 });
        return 0;
    });

    /// <summary>An order he took (set-up data): ten of tea at 100 + 5% GST, 1,050.00.</summary>
    private void Order(int by, int shop, DateTime at, FieldOrderStatus status = FieldOrderStatus.Placed) => Add(s =>
    {
        var id = s.NextId<ShopOrder>();
        // The order number is built from the id, so each seeded order's number is distinct. Its
        // single line, 10 × 100 plus 5% GST, gives 1,000 + 50 = 1,050.00.
        s.Orders.Add(new ShopOrder
        {
            Id = id, TenantId = 1, ShopId = shop, PlacedByUserId = by, OrderNumber = $"SO-T-{id}", PlacedAt = at, Status = status, Latitude = Lat, Longitude = Lng,
            Items = [new ShopOrderItem { Sku = "TEA250", ProductName = "Tea 250 g", Quantity = 10, SellingPrice = 100m, GstPercent = 5m }],
        });
        // The id is returned only to satisfy Add; Order itself discards it.
        return id;
    });

    private void Visit(int by, int shop, DateTime at) => Add(s =>
    {
        // Records a no-sale visit with the reason ShopClosed, which the trail shows as "No order
        // at" the shop.
        s.Visits.Add(new FieldVisit { Id = s.NextId<FieldVisit>(), TenantId = 1, UserId = by, ShopId = shop, Latitude = Lat, Longitude = Lng, Reason = VisitNoSaleReason.ShopClosed, At = at });
        return 0;
    });

    private static Task GoAsync(string route) => DoAsync(() => Shell.Current.GoToAsync(route));

    /// <summary>
    /// Taps the first Frame on screen whose BindingContext is a T matching the predicate; First
    /// throws if no row matches.
    /// </summary>
    private static Task TapRowAsync<T>(Func<T, bool> row) =>
        DoAsync(() => Shown().OfType<Frame>().First(f => f.BindingContext is T item && row(item)).Tap());

    [Fact]
    public async Task The_live_map_lists_each_person_with_his_last_position_and_how_fresh_it_is()
    {
        await app.LaunchAsync();
        var ravi = app.Person("Ravi Kumar");
        app.Person("Sunil Deshmukh");
        // The newer ping (3 min old) is added before the older one (40 min), so the expected
        // latitude Lat + 0.001 shows the map picks the latest by time, not by insertion order.
        // Three minutes is inside two 5-minute intervals, hence Fresh; Sunil never pinged, hence
        // Never.
        Ping(ravi, Lat + 0.001, DateTime.UtcNow.AddMinutes(-3));
        Ping(ravi, Lat, DateTime.UtcNow.AddMinutes(-40));
        await SignInAsync();
        await GoAsync("livestaffmap");

        Assert.Equal([("Sunil Deshmukh", PositionFreshness.Never, 0d), ("Ravi Kumar", PositionFreshness.Fresh, Lat + 0.001)],
            await ReadAsync(() => Vm<LiveStaffMapViewModel>().People.Select(p => (p.FullName, p.Freshness, p.Latitude)).ToList()));
        Assert.Contains("1 of 2 up to date · 1 have ever reported · expected every 5 min", (await ScreenAsync()).Texts);
    }

    [Fact]
    public async Task His_trail_for_a_day_joins_that_days_pings_in_time_order_with_the_stops_he_made()
    {
        await app.LaunchAsync();
        var ravi = app.Person("Ravi Kumar");
        var sai = Shop("Sai Stores");
        // Today's pings are inserted 10:00 first, then 09:00, and yesterday's 12:00 ping must be
        // left out. The expected summary and the map's points array therefore prove both the day
        // filter and the time sort; the 09:30 visit is the one stop.
        Ping(ravi, 18.53, IstAt(0, 10));
        Ping(ravi, 18.52, IstAt(0, 9));
        Ping(ravi, 18.6, IstAt(-1, 12));
        Visit(ravi, sai, IstAt(0, 9.5));
        await SignInAsync();
        await GoAsync($"adminstafftrail?userId={ravi}&date={Ist.Today:yyyy-MM-dd}");

        var texts = (await ScreenAsync()).Texts;
        Assert.Contains("2 positions · 1 stop · 09:00 to 10:00", texts);
        Assert.Contains("No order at Sai Stores", texts);
        Assert.Contains("const points = [{\"lat\":18.52,\"lng\":73.8567,\"at\":\"09:00\"},{\"lat\":18.53,\"lng\":73.8567,\"at\":\"10:00\"}];",
            await ReadAsync(() => Vm<AdminStaffTrailViewModel>().MapHtml));
    }

    [Fact]
    public async Task Switching_one_person_off_on_the_tracking_page_keeps_his_other_exceptions_and_ends_his_tracking()
    {
        await app.LaunchAsync();
        var ravi = app.Person("Ravi Kumar");
        // An unrelated override is set first to show that saving the tracking page merges
        // location_tracking=false into the existing dictionary instead of replacing it.
        Add(s => s.Users.Single(u => u.Id == ravi).FeatureOverrides["field_orders"] = true);
        await SignInAsync();
        await GoAsync("admintracking");
        // Single works because Ravi is the only person created, which is also why the saved
        // message says nobody is selected.
        await DoAsync(() => Vm<AdminTrackingViewModel>().Staff.Single().IsTracked = false);
        await TapAsync("Save");

        Assert.Contains("Saved. Nobody is selected, so nothing will be recorded. Phones pick this up on their next refresh; the server stops accepting positions from anyone switched off straight away.",
            (await ScreenAsync()).Texts);
        lock (app.Store.Gate)
        {
            var user = app.Store.Users.Single(u => u.Id == ravi);
            Assert.Equal(new Dictionary<string, bool> { ["field_orders"] = true, ["location_tracking"] = false }, user.FeatureOverrides);
            Assert.DoesNotContain("location_tracking", FeaturesApi.EffectiveKeys(app.Store, user));
        }
    }

    [Fact]
    public async Task The_team_list_opens_his_timeline_which_counts_his_orders_and_visits_by_ist_day()
    {
        await app.LaunchAsync();
        var ravi = app.Person("Ravi Kumar");
        var sai = Shop("Sai Stores");
        // Both on the same UTC day (yesterday), on two IST days.
        Order(ravi, sai, IstAt(0, 0.1));
        Order(ravi, sai, IstAt(0, 0.2), FieldOrderStatus.Cancelled);
        // Expected counts: the 8-day-old order falls outside the 7-day window and the cancelled
        // order is left out of the order count and worth, leaving 1 order worth 1,050 and 1 visit.
        // The timeline still lists the cancelled order, so Today has 2 entries and Yesterday 1,
        // giving activity on 2 of 7 days.
        Visit(ravi, sai, IstAt(-1, 23.9));
        Order(ravi, sai, IstAt(-8, 12));
        await SignInAsync();
        await GoAsync("adminactivity");
        await TapRowAsync<StaffActivityRow>(r => r.FullName == "Ravi Kumar");

        var texts = (await ScreenAsync()).Texts;
        Assert.Contains("1 order · worth 1,050 · 1 visit", texts);
        Assert.Contains("active on 2 of 7 days", texts);
        Assert.Equal([("Today", "2 entries"), ("Yesterday", "1 entry")],
            await ReadAsync(() => Vm<AdminStaffActivityViewModel>().Timeline.Select(d => (d.Header, d.Count)).ToList()));
    }

    /// <summary>Ravi's orders at two shops this week, one last month and a cancelled one; the reports hub opens Orders.</summary>
    private async Task<ReportViewModel> OrdersReportAsync()
    {
        await app.LaunchAsync();
        var ravi = app.Person("Ravi Kumar");
        var (sai, om) = (Shop("Sai Stores"), Shop("Om Traders"));
        // Only the Om Traders order at 00:30 IST falls on today. The cancelled order never appears
        // in any report result, and the 20-day-old one appears only when no date range applies.
        Order(ravi, sai, IstAt(-3, 11));
        Order(ravi, om, IstAt(0, 0.5));
        Order(ravi, om, IstAt(-1, 10), FieldOrderStatus.Cancelled);
        Order(ravi, sai, IstAt(-20, 10));
        await SignInAsync();
        await GoAsync("reports");
        await TapRowAsync<ReportMenuRow>(r => r.Title == "Orders");
        return Vm<ReportViewModel>();
    }

    /// <summary>
    /// Formats a day with the invariant culture so it matches the summary's day headers whatever
    /// the machine's culture.
    /// </summary>
    private static string Day(int days) => Ist.Today.AddDays(days).ToString("ddd d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);

    [Fact]
    public async Task The_orders_report_for_the_week_lists_its_orders_and_the_summary_view_totals_them()
    {
        var report = await OrdersReportAsync();
        await DoAsync(() => report.From = Ist.Today.AddDays(-6));
        await TapAsync("Run");

        Assert.Equal(["Sai Stores", "Om Traders"], await ReadAsync(() => report.Rows.Select(r => r.Title).ToList()));
        Assert.Equal(("Orders", "2"), await ReadAsync(() => (report.Summary[0].Label, report.Summary[0].Value)));
        await TapAsync("Summarize report");
        // Rows with a null amount are section headers. Ravi's 2,100.00 is the two uncancelled
        // orders in range, 1,050.00 each, which split across the two days as 1,050.00 apiece.
        Assert.Equal([("By salesperson", null), ("Ravi Kumar", "2,100.00"), ("By day", null), (Day(-3), "1,050.00"), (Day(0), "1,050.00")], await ReadAsync(() => report.Rows.Select(r => (r.Title, r.Amount)).ToList()));
    }

    [Fact]
    public async Task The_report_downloads_as_a_pdf_and_an_excel_workbook_of_its_rows()
    {
        await OrdersReportAsync();
        // Drains reports left by earlier work so that only the two downloads triggered here are
        // read back.
        Headless.TakeReports();
        await TapAsync("PDF");
        await TapAsync("Excel");

        // Each entry carries its file path after the first " /"; the slice starts at the slash, so
        // the path keeps its leading "/".
        var files = Headless.TakeReports().Select(r => r[(r.IndexOf(" /", StringComparison.Ordinal) + 1)..]).ToList();
        // Checks the file signatures: "%PDF" for the PDF and the zip local-header bytes, since an
        // Excel workbook is a zip package. Latin1 maps each byte to one character.
        Assert.Equal(["%PDF", "PK\u0003\u0004"], files.Select(f => Encoding.Latin1.GetString(File.ReadAllBytes(f)[..4])));
        using var workbook = ZipFile.OpenRead(files[1]);
        // Concatenates every part under xl/ so the check does not depend on which part holds the
        // text; the amount is written unformatted as 1050.
        var sheet = string.Concat(workbook.Entries.Where(e => e.FullName.StartsWith("xl/")).Select(e => new StreamReader(e.Open()).ReadToEnd()));
        Assert.Contains("Om Traders", sheet);
        Assert.Contains("1050", sheet);
    }

    [Fact]
    public async Task A_range_that_ends_before_it_starts_shows_the_servers_message()
    {
        var report = await OrdersReportAsync();
        // From stays at today while To moves two days back, so the range ends before it starts.
        await DoAsync(() => report.To = Ist.Today.AddDays(-2));
        await TapAsync("Run");

        Assert.StartsWith("Could not load the report: The range ends (", await ReadAsync(() => report.Message));
    }

    [Fact]
    public async Task The_orders_report_starts_today_the_others_look_back_thirty_days_and_filters_narrow_the_rows()
    {
        var report = await OrdersReportAsync();
        // Opening Orders runs it straight away for today only, so just the 00:30 Om Traders order
        // shows.
        Assert.Equal((Ist.Today, Ist.Today, "Om Traders"), await ReadAsync(() => (report.From, report.To, string.Join(", ", report.Rows.Select(r => r.Title)))));
        await GoAsync("..");
        await TapRowAsync<ReportMenuRow>(r => r.Title == "Visits & no-sale calls");
        Assert.Equal(Ist.Today.AddDays(-30), await ReadAsync(() => Vm<ReportViewModel>().From));

        var api = app.App.Services.GetRequiredService<IApiService>();
        async Task<List<string>> Shops(string query) =>
            [.. (await api.GetAsync<ReportTable>($"field/reports/Orders?{query}"))!.Sections[0].Rows.Select(r => r.Cells[0])];
        var om = Add(s => s.Shops.Single(x => x.ShopName == "Om Traders").Id);
        // With no dates given, all three uncancelled orders come back in the order asserted; the
        // week range drops the 20-day-old one.
        Assert.Equal(["Sai Stores", "Sai Stores", "Om Traders"], await Shops("take=500"));
        Assert.Equal(["Sai Stores", "Om Traders"], await Shops($"from={Ist.Today.AddDays(-6):yyyy-MM-dd}&to={Ist.Today:yyyy-MM-dd}"));
        Assert.Equal(["Om Traders"], await Shops($"shopId={om}"));
        // "om" matches Om Traders but not Sai Stores, so the search ignores case.
        Assert.Equal(["Om Traders"], await Shops("search=om"));
        // None of the seeded orders was placed by user 1, so filtering by that salesperson leaves
        // nothing.
        Assert.Empty(await Shops("salespersonId=1"));
    }
}

/// <summary>How fresh a position reads against the ping interval.</summary>
public class TrackingRuleTests
{
    /// <summary>
    /// Builds a row for a position minutesOld in the past, measured against the current time and
    /// the given ping interval; placed false passes null coordinates.
    /// </summary>
    private static PositionFreshness Freshness(double minutesOld, int intervalSeconds = 300, bool placed = true) =>
        new LivePersonRow(new LiveStaffMapViewModel.LivePositionDto(1, "Ravi", UserRole.SalesPerson, placed ? 18.5 : null, placed ? 73.8 : null,
            DateTime.UtcNow.AddMinutes(-minutesOld), null, null, null), DateTime.UtcNow, intervalSeconds).Freshness;

    [Fact]
    public void Fresh_within_two_intervals_late_within_six_then_stale_and_never_without_a_position()
    {
        // At the default 300 s, two intervals are 10 min and six are 30 min, so 9.9 is Fresh, 10.1
        // and 29.9 are Late and 30.1 is Stale. With 10 s raised to 60 s, 1.9 min is under 2 min
        // and stays Fresh. With 7200 s capped at 3600 s, 361 min exceeds the 360 min limit and is
        // Stale.
        Assert.Equal([PositionFreshness.Fresh, PositionFreshness.Late, PositionFreshness.Late, PositionFreshness.Stale, PositionFreshness.Never],
            [Freshness(9.9), Freshness(10.1), Freshness(29.9), Freshness(30.1), Freshness(1, placed: false)]);
        // The interval is read between a minute and an hour.
        Assert.Equal([PositionFreshness.Fresh, PositionFreshness.Stale], [Freshness(1.9, intervalSeconds: 10), Freshness(361, intervalSeconds: 7200)]);
    }
}
