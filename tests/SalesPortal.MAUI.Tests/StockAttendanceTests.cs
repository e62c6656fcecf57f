/*
 * Tests depot stock and staff attendance on a fresh app and server per test. Products, stock
 * movements, attendance list members and records are seeded straight into the server's store under
 * its Gate lock. The tests then check what the admin's Depot setup screens and a salesman's Mark
 * attendance screen show. Stock balances come from the movements posted through
 * app.Store.PostStock, so each expected quantity below is traced from those movements. The phone's
 * position is the shared Headless.Gps, which some tests set and Dispose clears after every test.
 */
using Maui.StandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;
using SalesPortal.Server;
using static SalesPortal.MAUI.Tests.AppFixture;

namespace SalesPortal.MAUI.Tests;

/// <summary>Depot stock and staff attendance, from the admin's Depot setup and a salesman's phone, on a fresh server each.</summary>
[Collection(AppCollection.Name)]
public class StockAttendanceTests(AppFixture app) : IDisposable
{
    /// <summary>
    /// Office position in degrees; 0.0003 degrees of latitude north is about 33 m and 0.018 degrees
    /// about 2.0 km, the distances the self-marking messages report.
    /// </summary>
    private const double OfficeLat = 12.9716, OfficeLon = 77.5946;

    /// <summary>The phone's position is the device's, shared by every test: none is left behind.</summary>
    public void Dispose() => Headless.Gps = null;

    [Fact]
    public async Task Stock_on_hand_lists_every_product_and_pack_with_what_orders_took()
    {
        await app.LaunchAsync();
        // Tea has no named packs and gets one row; Soap's two packs each get a row in the order
        // given, so Single comes before Case of 12.
        var tea = Product("Tea 250 g");
        var soap = Product("Soap", "Single", "Case of 12");
        lock (app.Store.Gate)
        {
            // Tea is counted at 40 and a sale of 12 tied to a field order takes it to 28; Soap has
            // no movements, so both its packs are 0: 3 items, 2 out of stock.
            Post(tea, null, StockMovementKind.Count, 40);
            app.Store.PostStock(new StockMovement
            {
                TenantId = 1, ProductId = tea, Kind = StockMovementKind.Sale, Quantity = 12, MovementDate = Ist.Today, FieldOrderId = 7,
            });
        }
        await OpenAsync("Stock");

        var rows = await ReadAsync(() => Vm<AdminStockViewModel>().Rows.Select(r => $"{r.PickerLabel}: {r.QuantityLabel}").ToList());
        Assert.Equal(["Soap — Single: 0 pc", "Soap — Case of 12: 0 pc", "Tea 250 g: 28 pc"], rows);
        Assert.Contains("3 items · 2 out of stock", (await ScreenAsync()).Texts);
    }

    [Fact]
    public async Task An_opening_a_purchase_damage_and_a_count_move_the_stock_each_their_way()
    {
        await app.LaunchAsync();
        Product("Tea 250 g");
        await OpenAsync("Stock");
        // Opens the first row, the only product, on its item page.
        await DoAsync(() => Vm<AdminStockViewModel>().OpenCommand.Execute(Vm<AdminStockViewModel>().Rows[0]));
        // Running balance: count 50 records +50, purchase +20 makes 70, damage -3 makes 67, and a
        // count of 65 records the difference, -2.
        foreach (var (button, quantity) in new[] { ("Count", "50"), ("Purchase", "20"), ("Damage", "3"), ("Count", "65") })
        {
            await TapAsync(button);
            await DoAsync(() =>
            {
                var entry = Vm<AdminStockEntryViewModel>();
                entry.Quantity = quantity;
                (entry.Supplier, entry.BillNumber, entry.Rate) = ("Assam Traders", "B-101", "82.5");
            });
            await TapAsync("Save");
        }

        Assert.Contains("In stock: 65 pc", (await ScreenAsync()).Texts);
        // Movements are expected newest first.
        Assert.Equal(["Stock count -2 pc Counted 65 · by Demo Admin", "Damage -3 pc by Demo Admin",
                "Purchase +20 pc Assam Traders · Bill B-101 · ₹82.5 each · by Demo Admin", "Stock count +50 pc Counted 50 · by Demo Admin"],
            await ReadAsync(() => Vm<AdminStockItemViewModel>().Movements.Select(m => $"{m.KindLabel} {m.QuantityLabel} {m.Detail}").ToList()));
    }

    [Fact]
    public async Task A_purchase_of_nothing_is_refused_and_a_count_of_nothing_empties_the_shelf()
    {
        await app.LaunchAsync();
        var tea = Product("Tea 250 g");
        lock (app.Store.Gate)
            Post(tea, null, StockMovementKind.Purchase, 9);
        await OpenAsync("Stock");
        await TapAsync("Add entry");
        // The first item gets quantity "0" with the form's default kind, which must be refused.
        await DoAsync(() => (Vm<AdminStockEntryViewModel>().SelectedItemIndex, Vm<AdminStockEntryViewModel>().Quantity) = (0, "0"));
        await TapAsync("Save");
        Assert.Contains("Enter a quantity above zero.", (await ScreenAsync()).Texts);

        // The same rule is checked on the server by posting a damage of 0 through IApiService; the
        // refusal arrives as HttpRequestException with the server's message.
        var api = app.App.Services.GetRequiredService<IApiService>();
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => api.PostAsync<object>("stock",
            new RecordStockRequest(tea, null, StockMovementKind.Damage, 0, null, null, null, null, null)));
        Assert.Equal("Enter a quantity above zero.", refused.Message);

        // The kind at index 3 is then saved with the same 0, and the earlier purchase of 9 ends at
        // 0 pc.
        await DoAsync(() => Vm<AdminStockEntryViewModel>().SelectedKindIndex = 3);
        await TapAsync("Save");
        Assert.Equal(["Tea 250 g: 0 pc"], await ReadAsync(() => Vm<AdminStockViewModel>().Rows.Select(r => $"{r.PickerLabel}: {r.QuantityLabel}").ToList()));
    }

    [Fact]
    public async Task Deleting_a_purchase_rebuilds_the_balances_and_a_sale_cannot_be_deleted()
    {
        await app.LaunchAsync();
        var tea = Product("Tea 250 g");
        lock (app.Store.Gate)
        {
            // Count 50, purchase 20 (70), count 65 (recorded as -5) and a sale of 5 leave 60 in
            // stock.
            Post(tea, null, StockMovementKind.Count, 50);
            Post(tea, null, StockMovementKind.Purchase, 20);
            Post(tea, null, StockMovementKind.Count, 65);
            app.Store.PostStock(new StockMovement
            {
                TenantId = 1, ProductId = tea, Kind = StockMovementKind.Sale, Quantity = 5, MovementDate = Ist.Today, FieldOrderId = 3,
            });
        }
        await OpenAsync("Stock");
        await DoAsync(() => Vm<AdminStockViewModel>().OpenCommand.Execute(Vm<AdminStockViewModel>().Rows[0]));
        // Movements[0] is the newest, the sale, which must not be deletable.
        Assert.False(await ReadAsync(() => Vm<AdminStockItemViewModel>().Movements[0].CanDelete));

        // Without the purchase, the first count stays +50, the count of 65 is recomputed from -5
        // to +15, and the sale still takes 5, so stock stays 60.
        await TapOnAsync<StockMovementRow>("Delete", r => r.KindLabel == "Purchase");
        await AnswerAsync("Remove");

        Assert.Contains("In stock: 60 pc", (await ScreenAsync()).Texts);
        Assert.Equal(["Delivered -5 pc", "Stock count +15 pc", "Stock count +50 pc"],
            await ReadAsync(() => Vm<AdminStockItemViewModel>().Movements.Select(m => $"{m.KindLabel} {m.QuantityLabel}").ToList()));
    }

    [Fact]
    public async Task A_day_is_marked_one_by_one_and_the_rest_present_people_without_a_login_included()
    {
        await app.LaunchAsync();
        app.Person("Ravi Kumar", UserRole.SalesPerson);
        Member("Sunil Yadav", StaffType.Labour);
        Member("Mohan Lal", StaffType.Labour);
        await OpenAsync("Attendance");

        // Sunil is marked half day first, so the bulk mark sets only Mohan and Ravi present, with
        // or without a login.
        await TapOnAsync<AttendanceRow>("Half day", r => r.Name == "Sunil Yadav");
        await TapAsync("Mark everyone not marked as present");

        Assert.Contains("2 present · 1 half day · 0 absent · 0 leave", (await ScreenAsync()).Texts);
        // Rows are in name order; members without a login are labelled "no login".
        Assert.Equal(["Mohan Lal Labour · no login Present", "Ravi Kumar Sales person Present", "Sunil Yadav Labour · no login Half day"],
            await ReadAsync(() => Vm<AdminAttendanceViewModel>().Rows.Select(r => $"{r.Name} {r.TypeLabel} {r.StatusLabel}").ToList()));
    }

    [Fact]
    public async Task Last_months_summary_counts_a_half_day_as_half_and_the_days_nobody_marked()
    {
        await app.LaunchAsync();
        var sunil = Member("Sunil Yadav", StaffType.Labour);
        // The first day of last month by Ist.Today, where the seeded records go.
        var first = new DateTime(Ist.Today.Year, Ist.Today.Month, 1).AddMonths(-1);
        lock (app.Store.Gate)
            foreach (var (day, status) in new[] { (0, AttendanceStatus.Present), (1, AttendanceStatus.Present),
                         (2, AttendanceStatus.HalfDay), (3, AttendanceStatus.Absent), (4, AttendanceStatus.Leave) })
                app.Store.AttendanceRecords.Add(new AttendanceRecord
                {
                    Id = app.Store.NextId<AttendanceRecord>(), TenantId = 1, StaffMemberId = sunil, WorkDate = first.AddDays(day),
                    Status = status, Source = AttendanceSource.Admin,
                });
        await OpenAsync("Attendance");
        await TapAsync("Month");
        // The month view opens on the current month; "‹" steps back one month to where the records
        // are.
        await TapAsync("‹");

        // The past month counts all its days; 2 present plus a half day at 0.5 gives 2.5, and the
        // 5 marked days leave, in a 30-day month, 25 not marked.
        var days = DateTime.DaysInMonth(first.Year, first.Month);
        Assert.Contains($"{days} days so far · half day counts as half", (await ScreenAsync()).Texts);
        Assert.Equal([$"Sunil Yadav 2.5 days 2 present · 1 half · 1 absent · 1 leave · {days - 5} not marked"],
            await ReadAsync(() => Vm<AdminAttendanceMonthViewModel>().Rows.Select(r => $"{r.Name} {r.DaysLabel} {r.Breakdown}").ToList()));
    }

    [Fact]
    public async Task The_staff_list_holds_everyone_with_a_login_and_takes_people_without_one()
    {
        await app.LaunchAsync();
        app.Person("Ravi Kumar", UserRole.SalesPerson);
        await OpenAsync("Attendance");
        await TapAsync("Staff list");
        await TapAsync("Add person");
        await DoAsync(() =>
        {
            var form = Vm<AdminAttendanceStaffEditViewModel>();
            (form.Name, form.PhoneNumber, form.SelectedTypeIndex) = ("Sunil Yadav", "9876543210", 3);
        });
        await TapAsync("Save");

        // The admin has a login but is not on the list (Not taken), Ravi's login puts him on it,
        // and Sunil is added without one.
        Assert.Equal(["Demo Admin Admin · +919800000001 · has app login Not taken",
                $"Ravi Kumar Sales person · {PhoneOf("Ravi Kumar")} · has app login On the list",
                "Sunil Yadav Accountant · 9876543210 · no login On the list"],
            await ReadAsync(() => Vm<AdminAttendanceStaffViewModel>().Rows.Select(r => $"{r.Name} {r.Subtitle} {r.StatusLabel}").ToList()));
    }

    [Fact]
    public async Task A_person_with_a_login_keeps_their_account_name_and_can_be_taken_off_the_list()
    {
        await app.LaunchAsync();
        app.Person("Ravi Kumar", UserRole.SalesPerson);
        await OpenAsync("Attendance");
        await TapAsync("Staff list");
        // Rows[1] is Ravi, after Demo Admin.
        await DoAsync(() => Vm<AdminAttendanceStaffViewModel>().EditCommand.Execute(Vm<AdminAttendanceStaffViewModel>().Rows[1]));
        Assert.Contains("Signs in to the app as Sales person: name and phone come from their account.", (await ScreenAsync()).Texts);
        // The name change does not stick, since his name comes from his account, while switching
        // IsActive off takes him off the list.
        await DoAsync(() => (Vm<AdminAttendanceStaffEditViewModel>().Name, Vm<AdminAttendanceStaffEditViewModel>().IsActive) = ("Ravi K", false));
        await TapAsync("Save");

        Assert.Equal("Ravi Kumar Not taken", await ReadAsync(() => $"{Vm<AdminAttendanceStaffViewModel>().Rows[1].Name} {Vm<AdminAttendanceStaffViewModel>().Rows[1].StatusLabel}"));
    }

    [Fact]
    public async Task The_office_is_set_where_the_admin_stands()
    {
        await app.LaunchAsync();
        await OpenAsync("Attendance");
        await TapAsync("Office");
        Headless.Gps = new Location(OfficeLat, OfficeLon) { Accuracy = 10 };
        await TapAsync("Use where I am");
        await DoAsync(() => Vm<AdminAttendanceSettingsViewModel>().RadiusMetres = "150");
        await TapAsync("Save");

        Assert.Contains("Saved. Staff can mark themselves present within 150 m of the office.", (await ScreenAsync()).Texts);
        lock (app.Store.Gate)
        {
            var office = app.Store.AttendanceSettingsOf(1);
            // The store keeps the position and the radius typed as "150" as the integer 150.
            Assert.Equal<(double?, double?, int)>((OfficeLat, OfficeLon, 150), (office.OfficeLatitude, office.OfficeLongitude, office.RadiusMetres));
        }
    }

    [Fact]
    public async Task A_salesman_at_the_office_marks_himself_present_and_the_office_sees_it()
    {
        // 0.0003 degrees north of the office, about 33 m, inside the radius.
        await MyAttendanceAsync(OfficeLat + 0.0003, OfficeLon);
        await TapAsync("Mark attendance");

        var texts = (await ScreenAsync()).Texts;
        Assert.Contains("Present", texts);
        Assert.Contains("Marked present, 33 m from the office.", texts);
        lock (app.Store.Gate)
            Assert.Equal(AttendanceSource.Self, app.Store.AttendanceRecords.Single(r => r.WorkDate == Ist.Today && r.Status == AttendanceStatus.Present).Source);
    }

    [Fact]
    public async Task Self_marking_is_refused_far_from_the_office_or_on_a_mocked_position()
    {
        await MyAttendanceAsync(OfficeLat + 0.018, OfficeLon);
        await TapAsync("Mark attendance");
        // This test sets no radius, and the refusal names 100 m.
        Assert.Contains("You are 2.0 km from the office. Mark yourself present within 100 m of it.", (await ScreenAsync()).Texts);

        // A position flagged as coming from a mock provider is refused even at the office itself.
        Headless.Gps = new Location(OfficeLat, OfficeLon) { Accuracy = 10, IsFromMockProvider = true };
        await TapAsync("Mark attendance");
        Assert.Contains("Your phone reports a mocked location. Turn off any app that fakes it and try again.", (await ScreenAsync()).Texts);
        lock (app.Store.Gate)
            Assert.Empty(app.Store.AttendanceRecords);
    }

    /// <summary>The office is set; Ravi signs in on his phone standing at the position given and opens Mark attendance.</summary>
    private async Task MyAttendanceAsync(double lat, double lon)
    {
        await app.LaunchAsync();
        app.Person("Ravi Kumar", UserRole.SalesPerson);
        lock (app.Store.Gate)
            (app.Store.AttendanceSettingsOf(1).OfficeLatitude, app.Store.AttendanceSettingsOf(1).OfficeLongitude) = (OfficeLat, OfficeLon);
        // The position is in place before sign-in, so Mark attendance opens with it.
        Headless.Gps = new Location(lat, lon) { Accuracy = 10 };
        await SignInAsync("ravi@demo.local", Password);
        await MenuAsync("Mark attendance");
    }

    /// <summary>Signs the seeded admin in and opens a door of the Depot setup hub.</summary>
    private static async Task OpenAsync(string door)
    {
        await SignInAsync();
        await MenuAsync("Depot setup");
        // The door is the first Frame containing a Label with exactly that text.
        await DoAsync(() => Shown().OfType<Frame>().First(f => Shown(f).OfType<Label>().Any(l => l.Text == door)).Tap());
    }

    /// <summary>A product in the catalogue (set-up data), sold by the piece, with the packs named.</summary>
    private int Product(string name, params string[] packs)
    {
        // Takes the Gate lock itself; NextId gives fresh ids to the product and each pack, and
        // each pack's SortOrder is its position in packs.
        lock (app.Store.Gate)
        {
            var id = app.Store.NextId<CatalogueProduct>();
            app.Store.Products.Add(new CatalogueProduct { Id = id, TenantId = 1, Name = name, Unit = "pc", Mrp = 120m });
            foreach (var (pack, i) in packs.Select((p, i) => (p, i)))
                app.Store.ProductVariants.Add(new ProductVariant { Id = app.Store.NextId<ProductVariant>(), ProductId = id, VariantLabel = pack, SortOrder = i });
            return id;
        }
    }

    /// <summary>
    /// Does not lock; every caller wraps it in lock (app.Store.Gate). Movements go to tenant 1,
    /// dated today, recorded by user 1.
    /// </summary>
    private void Post(int product, int? pack, StockMovementKind kind, decimal quantity) => app.Store.PostStock(new StockMovement
    {
        TenantId = 1, ProductId = product, ProductVariantId = pack, Kind = kind, Quantity = quantity, MovementDate = Ist.Today, RecordedByUserId = 1,
    });

    /// <summary>Someone on the attendance list without a login (set-up data).</summary>
    private int Member(string name, StaffType type)
    {
        // Takes the Gate lock and returns the new member's id, which seeded attendance records
        // refer to.
        lock (app.Store.Gate)
        {
            var id = app.Store.NextId<StaffMember>();
            app.Store.StaffMembers.Add(new StaffMember { Id = id, TenantId = 1, Name = name, StaffType = type });
            return id;
        }
    }

    private static Task TapOnAsync<T>(string button, Func<T, bool> which) =>
        DoAsync(() => Shown().OfType<Button>().First(b => b.Text == button && b.BindingContext is T row && which(row)).SendClicked());
}
