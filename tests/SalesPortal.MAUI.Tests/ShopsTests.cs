/*
 * Drives the admin's shop, beat and vehicle screens through a headless copy of the app, each test
 * on a freshly launched server. Set-up data goes straight into the fixture's store under its Gate
 * lock, and tests read the store the same way to check what the server saved. Screen actions and
 * reads go through the fixture's DoAsync, ReadAsync and ScreenAsync helpers against whichever view
 * model is showing. Most tests add their set-up data after LaunchAsync but before SignInAsync, so
 * the first screen load already sees it. The last two tests build view models directly, one with a
 * fake API that records every request path.
 */
using Maui.StandIn;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;
using SalesPortal.Server;
using static SalesPortal.MAUI.Tests.AppFixture;

namespace SalesPortal.MAUI.Tests;

/// <summary>Shops, beats and vehicles, from the admin's phone against a fresh server each.</summary>
[Collection(AppCollection.Name)]
public class ShopsTests(AppFixture app)
{
    /// <summary>Signs the seeded admin in on a fresh server and opens a menu item.</summary>
    private async Task OpenAsync(string menu)
    {
        // Order matters: the server must be up before SignInAsync, and the menu only exists once
        // signed in.
        await app.LaunchAsync();
        await SignInAsync();
        await MenuAsync(menu);
    }

    /// <summary>A shop already on the books (set-up data), as the office or a salesman's phone made it.</summary>
    private int Shop(string name, ShopApprovalStatus status = ShopApprovalStatus.Approved, double? lat = null, double? lng = null)
    {
        // Every store read and write in this class takes Gate, including the assertions that
        // inspect saved rows.
        lock (app.Store.Gate)
        {
            // Every set-up shop belongs to tenant 1, and its Id comes from the store's own
            // counter, so ids follow the order shops are made.
            var shop = new FieldShop
            {
                Id = app.Store.NextId<FieldShop>(), TenantId = 1, ShopName = name, City = "Pune", ApprovalStatus = status,
                Latitude = lat, Longitude = lng,
            };
            app.Store.Shops.Add(shop);
            // The returned id is the handle later passed to Beat and Stored.
            return shop.Id;
        }
    }

    /// <summary>A beat walked by someone on some days, with shops in call order (set-up data).</summary>
    private void Beat(string name, int? walker, params int[] shopIds)
    {
        lock (app.Store.Gate)
        {
            var beat = new SalesRoute { Id = app.Store.NextId<SalesRoute>(), TenantId = 1, Name = name, AssignedUserId = walker };
            // SortOrder counts from 1 in the order the ids are passed, so Beat("Pune East", null,
            // anand, shop) puts anand at 1 and shop at 2. Single throws for an id not yet in
            // Shops, so every shop must be created before its beat.
            beat.Shops = [.. shopIds.Select((id, i) => new SalesRouteShop
            {
                Id = app.Store.NextId<SalesRouteShop>(), ShopId = id, SortOrder = i + 1, Shop = app.Store.Shops.Single(s => s.Id == id),
            })];
            app.Store.Routes.Add(beat);
        }
    }

    /// <summary>
    /// Returns the stored object itself, so setting a property on it, as the first test does with
    /// ClosedAt, changes the server's copy.
    /// </summary>
    private FieldShop Stored(int id)
    {
        lock (app.Store.Gate)
            return app.Store.Shops.Single(s => s.Id == id);
    }

    /// <summary>
    /// Fills whichever view model of type T is current, as a user typing into its fields would.
    /// </summary>
    private static Task FillAsync<T>(Action<T> fill) => DoAsync(() => fill(Vm<T>()));

    /// <summary>
    /// Picks the first shown button with that text whose row binding is a T matching which, so the
    /// same button text on other rows is skipped; First throws, failing the test, if no such row is
    /// shown.
    /// </summary>
    private static Task TapOnAsync<T>(string button, Func<T, bool> which) =>
        DoAsync(() => Shown().OfType<Button>().First(b => b.Text == button && b.BindingContext is T row && which(row)).SendClicked());

    private static Task TapOnShopAsync(string button, string shop) => TapOnAsync<AdminShopRow>(button, r => r.ShopName == shop);

    private static Task<List<string>> ShopsShownAsync() => ReadAsync(() => Vm<AdminShopsViewModel>().Shops.Select(s => s.ShopName).ToList());

    /// <summary>
    /// Single throws unless exactly one prompt dialog is open, so each call must follow the action
    /// that raised it.
    /// </summary>
    private static Task PromptAsync(string? text) => DoAsync(() => Headless.OpenDialogs.Single(d => d.Kind == "prompt").Close(text));

    [Fact]
    public async Task The_shop_list_searches_and_filters_on_the_server()
    {
        // The server starts first; the shops below are added before sign-in so the list's first
        // load includes them.
        await app.LaunchAsync();
        Shop("Gupta Traders");
        Shop("Gupta Medicals", ShopApprovalStatus.Pending);
        Shop("Anand General");
        var closed = Shop("Gupta Bakery");
        Stored(closed).ClosedAt = DateTime.UtcNow;
        await SignInAsync();
        await MenuAsync("Shops");
        // The closed Gupta Bakery is hidden by default, the pending shop is listed, and names come
        // back alphabetically.
        Assert.Equal(["Anand General", "Gupta Medicals", "Gupta Traders"], await ShopsShownAsync());
        Assert.Contains("1 pending", (await ScreenAsync()).Texts);

        await DoAsync(() => Vm<AdminShopsViewModel>().Search = "gupta");
        await Task.Delay(500);   // the list asks the server once typing has paused (350 ms)
        await IdleAsync();
        Assert.Equal(["Gupta Medicals", "Gupta Traders"], await ShopsShownAsync());
        // Filter index 2 drops the pending Gupta Medicals, leaving only the approved match.
        await DoAsync(() => Vm<AdminShopsViewModel>().SelectedFilterIndex = 2);
        Assert.Equal(["Gupta Traders"], await ShopsShownAsync());
        // Showing closed shops brings Gupta Bakery back while the search and filter still apply.
        await DoAsync(() => Vm<AdminShopsViewModel>().ShowClosed = true);
        Assert.Equal(["Gupta Bakery", "Gupta Traders"], await ShopsShownAsync());
    }

    [Fact]
    public async Task A_shop_added_by_the_office_waits_for_approval_and_is_edited()
    {
        await OpenAsync("Shops");
        await TapAsync("Add shop");
        // The GST number here is one character short, so the first Save must be refused with the
        // length message.
        await FillAsync<AdminShopEditViewModel>(vm => (vm.ShopName, vm.OwnerName, vm.City, vm.GstNumber) = ("Sharma Stores", "Raj", "Pune", "27ABCDE1234F1Z"));
        await TapAsync("Save");
        Assert.Contains("A GST number is 15 characters — this one has 14. Leave it blank if the shop is not registered.", (await ScreenAsync()).Texts);
        // The number is fixed to 15 characters, and the credit limit is typed as text, as the
        // entry field holds it.
        await FillAsync<AdminShopEditViewModel>(vm => (vm.GstNumber, vm.CreditLimit) = ("27ABCDE1234F1Z5", "5000"));
        await TapAsync("Save");
        Assert.Contains("Sharma Stores", (await ScreenAsync()).Texts);
        Assert.Contains("Pending", (await ScreenAsync()).Texts);

        // Editing must reopen the saved values, shown here by the owner name coming back.
        await TapOnShopAsync("Edit", "Sharma Stores");
        Assert.Equal("Raj", await ReadAsync(() => Vm<AdminShopEditViewModel>().OwnerName));
        await FillAsync<AdminShopEditViewModel>(vm => vm.ShopName = "Sharma Super Stores");
        await TapAsync("Save");
        Assert.Equal(["Sharma Super Stores"], await ShopsShownAsync());
        // The fresh server holds no other shop, so the office-added one has id 1; the text "5000"
        // is stored as 5000m, and a rename does not approve it.
        Assert.Equal((5000m, "27ABCDE1234F1Z5", ShopApprovalStatus.Pending), (Stored(1).CreditLimit, Stored(1).GstNumber, Stored(1).ApprovalStatus));
    }

    [Fact]
    public async Task A_shop_sent_back_and_saved_again_waits_again_its_anchor_unmoved()
    {
        await app.LaunchAsync();
        // Starts rejected and already anchored, so the save below is a resubmission.
        var shop = Shop("Gupta Traders", ShopApprovalStatus.Rejected, 18.52, 73.85);
        await SignInAsync();
        await MenuAsync("Shops");
        await TapOnShopAsync("Edit", "Gupta Traders");
        // Coordinates are shown to five decimals, 18.52 as 18.52000.
        Assert.Contains("Anchored at 18.52000, 73.85000 — fixed once set.", (await ScreenAsync()).Texts);
        await FillAsync<AdminShopEditViewModel>(vm => vm.Phone = "9800011111");
        await TapAsync("Save");

        // Saving a sent-back shop puts it back to Pending and counts one resubmission, while the
        // coordinates stay as they were.
        Assert.Equal((ShopApprovalStatus.Pending, 1, 18.52, 73.85),
            (Stored(shop).ApprovalStatus, Stored(shop).ResubmitCount, Stored(shop).Latitude, Stored(shop).Longitude));
        Assert.Contains((await ScreenAsync()).Texts, t => t.StartsWith("added by admin") && t.EndsWith("resubmitted ×1"));
    }

    [Fact]
    public async Task Pending_shops_are_approved_or_sent_back_with_a_reason()
    {
        await app.LaunchAsync();
        var gupta = Shop("Gupta Traders", ShopApprovalStatus.Pending);
        var anand = Shop("Anand General", ShopApprovalStatus.Pending);
        await SignInAsync();
        await MenuAsync("Shops");

        await TapOnShopAsync("Approve", "Gupta Traders");
        // Approval waits for a confirm dialog, answered here with its Approve button.
        await AnswerAsync("Approve");
        Assert.Contains("Gupta Traders approved.", (await ScreenAsync()).Texts);
        await TapOnShopAsync("Send back", "Anand General");
        // A reason of only spaces must be refused: the shop stays Pending and can be sent back
        // again.
        await PromptAsync("  ");
        Assert.Equal(ShopApprovalStatus.Pending, Stored(anand).ApprovalStatus);
        await TapOnShopAsync("Send back", "Anand General");
        await PromptAsync("Needs the owner's phone");

        Assert.Contains("Rejected: Needs the owner's phone", (await ScreenAsync()).Texts);
        // The approver recorded is user 1, the id the signed-in admin is expected to have; with
        // both shops handled, no pending count remains.
        Assert.Equal((ShopApprovalStatus.Approved, 1), (Stored(gupta).ApprovalStatus, Stored(gupta).ApprovalByUserId));
        Assert.Equal(0, await ReadAsync(() => Vm<AdminShopsViewModel>().PendingCount));
    }

    [Fact]
    public async Task A_withdrawn_registration_cannot_be_ordered_from()
    {
        await app.LaunchAsync();
        var shop = Shop("Gupta Traders", ShopApprovalStatus.Pending);
        await SignInAsync();
        await MenuAsync("Shops");
        await TapOnShopAsync("Withdraw", "Gupta Traders");
        // A withdrawal asks for a reason, which then appears on the row after "Withdrawn: ".
        await PromptAsync("Duplicate of Gupta Stores");

        var texts = (await ScreenAsync()).Texts;
        Assert.Contains("Gupta Traders withdrawn — it can no longer be ordered from.", texts);
        Assert.Contains("Withdrawn: Duplicate of Gupta Stores", texts);
        // Withdrawal is stored as Cancelled, not Rejected.
        Assert.Equal(ShopApprovalStatus.Cancelled, Stored(shop).ApprovalStatus);
        // The Take order button is still shown on a withdrawn row, but tapping it gives the
        // refusal message instead of an order screen.
        await TapOnShopAsync("Take order", "Gupta Traders");
        Assert.Contains("Gupta Traders was withdrawn, so it cannot be ordered from.", (await ScreenAsync()).Texts);
    }

    [Fact]
    public async Task A_closed_shop_comes_off_its_beats_and_reopens_on_none()
    {
        await app.LaunchAsync();
        var (shop, anand) = (Shop("Gupta Traders"), Shop("Anand General"));
        // Gupta is second in call order behind Anand, so closing it must leave Anand alone on the
        // beat.
        Beat("Pune East", null, anand, shop);
        await SignInAsync();
        await MenuAsync("Shops");
        await TapOnShopAsync("Close for good", "Gupta Traders");
        // Closing takes two steps: the confirm dialog first, then the reason prompt.
        await AnswerAsync("Close it");
        await PromptAsync("Owner moved away");

        // The count of beats the shop came off appears in the message, 1 here.
        Assert.Contains("Gupta Traders is closed and came off 1 beat.", (await ScreenAsync()).Texts);
        Assert.Equal(["Anand General"], await ShopsShownAsync());
        lock (app.Store.Gate)
            Assert.Equal([anand], app.Store.Routes.Single().Shops.Select(s => s.ShopId));
        await DoAsync(() => Vm<AdminShopsViewModel>().ShowClosed = true);
        // The closed row names who closed it and why; the time in between is not checked.
        Assert.Contains((await ScreenAsync()).Texts, t => t.StartsWith("Closed ") && t.EndsWith(" by Demo Admin — Owner moved away"));

        await TapOnShopAsync("Reopen", "Gupta Traders");
        // An empty reason is accepted for reopening, unlike sending back.
        await PromptAsync("");
        Assert.Contains("Gupta Traders is open again. Put it on a beat if it should be visited.", (await ScreenAsync()).Texts);
        var row = await ReadAsync(() => Vm<AdminShopsViewModel>().Shops.Single(s => s.Id == shop));
        // Reopening does not restore the beat the shop came off.
        Assert.Equal(("On no beat", false), (row.RoutesLabel, row.IsClosed));
    }

    [Fact]
    public async Task A_shops_details_orders_and_place_on_the_map_open_from_the_list()
    {
        await app.LaunchAsync();
        Shop("Gupta Traders");
        Shop("Om Traders", lat: 18.5204, lng: 73.8567);
        await SignInAsync();
        await MenuAsync("Shops");
        // Drains earlier reports so the next TakeReports returns only what the map tap produced.
        Headless.TakeReports();
        await TapOnShopAsync("📍 Map", "Om Traders");
        // The map request carries the coordinates and name; the app itself stays on the shop list.
        Assert.Equal(["map: 18.5204,73.8567 Om Traders (None)"], Headless.TakeReports());
        Assert.Equal("//adminshops", (await ScreenAsync()).Location);
        // A row opens its detail through a tap gesture on its Grid, found by its shop-name label,
        // not through a button.
        await DoAsync(() => Shown().OfType<Grid>().First(g => g.GestureRecognizers.Count > 0 && Shown(g).OfType<Label>().Any(l => l.Text == "Gupta Traders")).Tap());

        Assert.Equal("//adminshops/shopdetail", (await ScreenAsync()).Location);
        Assert.Contains("Gupta Traders", (await ScreenAsync()).Texts);
        Assert.Contains("No GPS location saved yet.", (await ScreenAsync()).Texts);
        await Phone.BackAsync();
        // Waits for the list to settle after going back, before looking for the row's Orders
        // button.
        await IdleAsync();
        await TapOnShopAsync("Orders", "Gupta Traders");
        Assert.Equal("//adminshops/shoporders", (await ScreenAsync()).Location);
    }

    [Fact]
    public async Task A_beat_is_made_for_the_salesman_on_his_days_and_edited()
    {
        await app.LaunchAsync();
        var ravi = app.Person("Ravi Kumar", UserRole.SalesPerson);
        app.Person("Dinesh Rao", UserRole.Accountant);
        await SignInAsync();
        await MenuAsync("Beats");
        await TapAsync("Add beat");
        // Only the sales person is offered as a walker, after the Unassigned entry; the accountant
        // is left out.
        Assert.Equal(["Unassigned", "Ravi Kumar · Sales person"], await ReadAsync(() => Vm<AdminRouteEditViewModel>().AssigneeNames.ToList()));
        await FillAsync<AdminRouteEditViewModel>(vm =>
        {
            (vm.Name, vm.Code, vm.SelectedAssigneeIndex) = ("Pune East", "PE-1", 1);
            foreach (var day in vm.Days.Where(d => d.Label is "Mon" or "Thu")) day.IsOn = true;
        });
        await TapAsync("Save");
        Assert.Contains("Walked by Ravi Kumar", (await ScreenAsync()).Texts);

        await TapAsync("Edit");
        await FillAsync<AdminRouteEditViewModel>(vm => (vm.Name, vm.IsActive) = ("Pune East 2", false));
        await TapAsync("Save");
        // Unticking IsActive shows the beat as Off in the list.
        Assert.Contains("Off", (await ScreenAsync()).Texts);
        lock (app.Store.Gate)
        {
            var beat = app.Store.Routes.Single();
            Assert.Equal(("Pune East 2", "PE-1", ravi, false), (beat.Name, beat.Code, beat.AssignedUserId, beat.IsActive));
            // One schedule is stored per ticked day; Order() makes the check ignore the order they
            // were saved in.
            Assert.Equal([DayOfWeek.Monday, DayOfWeek.Thursday], beat.Schedules.Select(s => s.DayOfWeek).Order());
        }
    }

    [Fact]
    public async Task The_shops_on_a_beat_are_added_removed_and_moved_in_call_order()
    {
        await app.LaunchAsync();
        var (anand, gupta, sharma) = (Shop("Anand General"), Shop("Gupta Traders"), Shop("Sharma Stores"));
        Shop("Verma Bakery", ShopApprovalStatus.Rejected);
        Beat("Pune East", null, anand);
        await SignInAsync();
        await MenuAsync("Beats");
        await TapAsync("Shops");
        // Neither the shop already on the beat (Anand) nor the rejected Verma Bakery can be added.
        Assert.Equal(["Gupta Traders", "Sharma Stores"], await ReadAsync(() => Vm<AdminRouteShopsViewModel>().Available.Select(s => s.ShopName).ToList()));

        // From Anand, Gupta, Sharma, moving Sharma up gives Anand, Sharma, Gupta, and removing
        // Anand leaves Sharma then Gupta.
        await TapOnAsync<BeatShop>("Add", s => s.ShopId == gupta);
        await TapOnAsync<BeatShop>("Add", s => s.ShopId == sharma);
        await TapOnAsync<BeatShop>("↑", s => s.ShopId == sharma);
        await TapOnAsync<BeatShop>("Remove", s => s.ShopId == anand);
        await TapAsync("Save beat");
        Assert.Contains("Beat saved — 2 shops in call order.", (await ScreenAsync()).Texts);
        lock (app.Store.Gate)
            Assert.Equal([sharma, gupta], app.Store.Routes.Single().Shops.OrderBy(s => s.SortOrder).Select(s => s.ShopId));
    }

    [Fact]
    public async Task The_beat_map_draws_its_located_stops_in_call_order()
    {
        await app.LaunchAsync();
        // The middle stop, Anand General, has no location, so the map has two stops and one left
        // off.
        Beat("Pune East", null, Shop("Gupta Traders", lat: 18.5204, lng: 73.8567), Shop("Anand General"), Shop("Sharma Stores", lat: 18.5310, lng: 73.8446));
        await SignInAsync();
        await MenuAsync("Beats");
        await TapAsync("Map");

        Assert.Equal("//mgrboard/adminroutes/fieldmap", (await ScreenAsync()).Location);
        Assert.Contains((await ScreenAsync()).Texts, t => t.StartsWith("2 stops · ") && t.EndsWith("1 not on the map (no location saved)"));
        var html = await ReadAsync(() => Vm<FieldMapViewModel>().MapHtml);
        // Stops keep call order and skip the unlocated shop; 18.5310 is written as 18.531 in the
        // generated JSON.
        Assert.Contains("const stops = [{\"lat\":18.5204,\"lng\":73.8567,\"name\":\"Gupta Traders\",\"note\":null,\"done\":false},"
            + "{\"lat\":18.531,\"lng\":73.8446,\"name\":\"Sharma Stores\",\"note\":null,\"done\":false}];", html);
    }

    [Fact]
    public async Task A_deleted_beat_leaves_the_list_and_its_shops_stay()
    {
        await app.LaunchAsync();
        Beat("Pune East", null, Shop("Gupta Traders"));
        Beat("Pune West", null);
        await SignInAsync();
        await MenuAsync("Beats");
        await TapOnAsync<RouteRow>("Delete", r => r.Name == "Pune East");
        // Deleting waits for a confirm dialog answered with Delete.
        await AnswerAsync("Delete");

        Assert.Contains("Pune East deleted.", (await ScreenAsync()).Texts);
        Assert.Equal(["Pune West"], await ReadAsync(() => Vm<AdminRoutesViewModel>().Routes.Select(r => r.Name).ToList()));
        await MenuAsync("Shops");
        // Gupta Traders stays as a shop and now shows as on no beat.
        Assert.Contains("On no beat", (await ScreenAsync()).Texts);
    }

    [Fact]
    public async Task A_vehicle_is_added_with_the_delivery_person_as_driver()
    {
        await app.LaunchAsync();
        var dinesh = app.Person("Dinesh Rao", UserRole.DeliveryPerson);
        app.Person("Ravi Kumar", UserRole.SalesPerson);
        await SignInAsync();
        await MenuAsync("Vehicles");
        await TapAsync("Add vehicle");
        // Only delivery people are offered as drivers, after the No driver entry; the sales person
        // is left out.
        Assert.Equal(["No driver", "Dinesh Rao"], await ReadAsync(() => Vm<AdminVehicleEditViewModel>().DriverNames.ToList()));
        await FillAsync<AdminVehicleEditViewModel>(vm => (vm.RegistrationNumber, vm.VehicleType, vm.CapacityKg, vm.SelectedDriverIndex) = ("MH 12 AB 1234", "Tata Ace", "750", 1));
        await TapAsync("Save");
        Assert.Contains("Tata Ace · 750 kg · Dinesh Rao", (await ScreenAsync()).Texts);

        await TapAsync("Add vehicle");
        // Only the registration differs in case, spacing and dashes from the first vehicle, and it
        // is still refused as the same number.
        await FillAsync<AdminVehicleEditViewModel>(vm => vm.RegistrationNumber = "mh12-ab-1234");
        await TapAsync("Save");
        Assert.Contains("MH 12 AB 1234 is already registered.", (await ScreenAsync()).Texts);
        lock (app.Store.Gate)
            Assert.Equal(dinesh, app.Store.Vehicles.Single().AssignedUserId);
    }

    // ---- Rules

    /// <summary>The API as field/admin/shops answers it: the rows given, every path asked kept.</summary>
    private sealed class ShopListApi(params AdminShopDto[] rows) : IApiService
    {
        /// <summary>
        /// Holds every path asked for, in order; the tests read the last entry with [^1].
        /// </summary>
        public List<string> Asked { get; } = [];
        public Task<T?> GetAsync<T>(string endpoint)
        {
            Asked.Add(endpoint);
            // Each call returns a new list of the same rows; the cast only succeeds when T is a
            // type a List of AdminShopDto converts to, and throws otherwise.
            return Task.FromResult((T?)(object)rows.ToList());
        }
        /// <summary>
        /// Every other call throws, so a list load that tried to write would fail the test.
        /// </summary>
        public Task<T?> PostAsync<T>(string endpoint, object body) => throw new NotSupportedException();
        public Task<T?> PutAsync<T>(string endpoint, object body) => throw new NotSupportedException();
        public Task<T?> PatchAsync<T>(string endpoint, object? body = null) => throw new NotSupportedException();
        public Task<bool> DeleteAsync(string endpoint) => throw new NotSupportedException();
        public Task<byte[]?> GetBytesAsync(string endpoint) => throw new NotSupportedException();
        public Task<T?> PostFileAsync<T>(string endpoint, Stream content, string fileName, string? contentType = null) => throw new NotSupportedException();
        /// <summary>
        /// Handlers are accepted and dropped, so the session never expires.
        /// </summary>
        public event EventHandler? SessionExpired { add { } remove { } }
    }

    /// <summary>
    /// The id is the name's length, giving anand 5, Bina 4 and Chetan 6; only name, status,
    /// outstanding amount and the last field's day of month differ between rows.
    /// </summary>
    private static AdminShopDto Row(string name, ShopApprovalStatus status, decimal outstanding, int day) => new(name.Length, name, "", "", "",
        "", "", "", null, null, true, false, status, "", "", null, "", 0, null, "", outstanding, null, new DateTime(2026, 1, day));

    [Fact]
    public async Task The_shop_list_asks_the_server_for_the_filter_and_sorts_on_the_phone()
    {
        // The view model's commands run on this UI thread, so the body below goes through
        // InvokeAsync.
        UiThread.Start();
        var api = new ShopListApi(Row("anand", ShopApprovalStatus.Pending, 0m, 2), Row("Bina", ShopApprovalStatus.Approved, 900m, 3),
            Row("Chetan", ShopApprovalStatus.Pending, 50m, 1));
        var vm = new AdminShopsViewModel(api, new HeldReference());
        List<string> Names() => [.. vm.Shops.Select(s => s.ShopName)];
        await UiThread.InvokeAsync(async () =>
        {
            await vm.LoadAsync();
            // The default filter sends no query string, and the two pending rows give PendingCount
            // 2.
            Assert.Equal(("field/admin/shops", 2), (api.Asked[^1], vm.PendingCount));
            Assert.Equal(["anand", "Bina", "Chetan"], Names());
            // One expected order per sort index 1 to 4; index 1, for example, lists the
            // outstanding amounts 900, 50, 0 from highest to lowest.
            string[][] sorted = [["Bina", "Chetan", "anand"], ["Bina", "anand", "Chetan"], ["anand", "Chetan", "Bina"], ["Chetan", "Bina", "anand"]];
            for (var i = 1; i <= 4; i++)
            {
                // Names are read right after the index changes with no new load, so sorting
                // happens on the phone.
                vm.SelectedSortIndex = i;
                Assert.Equal(sorted[i - 1], Names());
            }

            (vm.SelectedFilterIndex, vm.Search) = (3, "ab");
            await vm.LoadAsync();
            // Filter 3 sends status=2, and the two-letter search "ab" is left out of the request.
            Assert.Equal("field/admin/shops?status=2", api.Asked[^1]);
            (vm.SelectedFilterIndex, vm.Search, vm.ShowClosed) = (0, " Gupta & Sons ", true);
            await vm.LoadAsync();
            // The search is trimmed and percent-encoded, " Gupta & Sons " becoming
            // Gupta%20%26%20Sons, and filter 0 adds no status.
            Assert.Equal("field/admin/shops?search=Gupta%20%26%20Sons&includeClosed=true", api.Asked[^1]);
        });
    }

    [Fact]
    public void Beat_shops_move_within_the_list_and_stay_numbered_from_one()
    {
        // No API is passed, since adding, moving and removing shops make no calls here.
        var vm = new AdminRouteShopsViewModel(null!);
        var shops = new[] { new BeatShop(1, "Anand", null), new BeatShop(2, "Bina", null), new BeatShop(3, "Chetan", null) };
        foreach (var shop in shops) vm.AddShopCommand.Execute(shop);
        (int, int)[] Order() => [.. vm.OnBeat.Select(s => (s.ShopId, s.Position))];

        // Moving the first shop up and the last one down changes nothing.
        vm.MoveUpCommand.Execute(vm.OnBeat[0]);
        vm.MoveDownCommand.Execute(vm.OnBeat[2]);
        Assert.Equal([(1, 1), (2, 2), (3, 3)], Order());
        // From 1, 2, 3, Chetan up gives 1, 3, 2, then Anand down gives 3, 1, 2, renumbered 1 to 3.
        vm.MoveUpCommand.Execute(vm.OnBeat[2]);
        vm.MoveDownCommand.Execute(vm.OnBeat[0]);
        Assert.Equal([(3, 1), (1, 2), (2, 3)], Order());
        // Removing Anand renumbers the rest, and adding Bina again, already on the beat, adds no
        // second copy.
        vm.RemoveShopCommand.Execute(shops[0]);
        vm.AddShopCommand.Execute(shops[1]);
        Assert.Equal([(3, 1), (2, 2)], Order());
        Assert.True(vm.HasUnsavedChanges);
    }
}
