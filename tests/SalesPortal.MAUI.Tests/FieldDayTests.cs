/*
 * Drives the phone app end to end against the fixture's server store, following a salesman through
 * a field day. The checks cover checking in and out, which beat counts as today's and how shops
 * are ordered, listing and searching, opening details and the map, registering a shop offline and
 * online, fixing a shop's location once, recording a no-sale visit that is not duplicated on
 * resend, and location pings. Set-up helpers write straight into app.Store under its Gate lock.
 * RaviAsync launches the app, seeds data, places the GPS and signs in, so seeded data exists
 * before the first screen loads. FieldDayRuleTests calls the capture and tracking services
 * directly with stub collaborators.
 */
using Maui.StandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;
using SalesPortal.Server;
using static SalesPortal.MAUI.Tests.AppFixture;

namespace SalesPortal.MAUI.Tests;

/// <summary>A salesman's day on his phone: the day card, today's beat, shops, new shops, visits, the map and pings.</summary>
[Collection(AppCollection.Name)]
public class FieldDayTests(AppFixture app) : IDisposable
{
    /// <summary>
    /// The point every test stands at. A shop created with lat = Lat also gets Lng, so it sits
    /// exactly where the phone reports itself.
    /// </summary>
    private const double Lat = 18.5204, Lng = 73.8567;

    /// <summary>The phone's position is the device's, shared by every test: none is left behind.</summary>
    public void Dispose() => (Headless.Gps, Headless.Online) = (null, true);

    /// <summary>A shop on the books (set-up data).</summary>
    private int Shop(string name, double? lat = null, ShopApprovalStatus status = ShopApprovalStatus.Approved)
    {
        // Writes go under the store's Gate, the same lock every read in these tests takes.
        lock (app.Store.Gate)
        {
            var shop = new FieldShop
            {
                Id = app.Store.NextId<FieldShop>(), TenantId = 1, ShopName = name, City = "Pune", ApprovalStatus = status,
                Latitude = lat, Longitude = lat is null ? null : Lng,
            };
            app.Store.Shops.Add(shop);
            return shop.Id;
        }
    }

    /// <summary>A beat walked on some weekdays (0 = Sunday), its shops in call order (set-up data).</summary>
    private SalesRoute Beat(string name, int walker, int[] days, params int[] shopIds)
    {
        lock (app.Store.Gate)
        {
            var beat = new SalesRoute
            {
                Id = app.Store.NextId<SalesRoute>(), TenantId = 1, Name = name, AssignedUserId = walker, IsActive = true,
                Schedules = [.. days.Select(d => new SalesRouteSchedule { DayOfWeek = (DayOfWeek)d })],
            };
            // SortOrder is the 1-based position in shopIds: two ids passed in order get 1 and 2.
            // Single throws when an id is not already in the store, so shops must be created
            // before the beat that lists them.
            beat.Shops = [.. shopIds.Select((id, i) => new SalesRouteShop
            {
                ShopId = id, SortOrder = i + 1, Shop = app.Store.Shops.Single(s => s.Id == id),
            })];
            app.Store.Routes.Add(beat);
            return beat;
        }
    }

    /// <summary>Ravi, standing at (<see cref="Lat"/>, <see cref="Lng"/>), signs in on a fresh server.</summary>
    private async Task<int> RaviAsync(Action<int>? setUp = null)
    {
        await app.LaunchAsync();
        var ravi = app.Person("Ravi Kumar");
        // setUp runs after launch but before the GPS fix and sign-in, so seeded shops and beats
        // are in place when the first screens load.
        setUp?.Invoke(ravi);
        Headless.Gps = new Location(Lat, Lng) { Accuracy = 10 };
        await SignInAsync("ravi@demo.local", Password);
        return ravi;
    }

    /// <summary>
    /// Returns shop names read from the view model of type T inside ReadAsync. Callers compare
    /// whole lists, so order matters.
    /// </summary>
    private static Task<List<string>> ShopsAsync<T>(Func<T, IEnumerable<RouteShopItem>> shops) =>
        ReadAsync(() => shops(Vm<T>()).Select(s => s.ShopName).ToList());

    /// <summary>
    /// Clicks the first shown button with the given text whose binding context is the named shop's
    /// row. First throws when no such button is on screen.
    /// </summary>
    private static Task TapOnShopAsync(string button, string shop) =>
        DoAsync(() => Shown().OfType<Button>().First(b => b.Text == button && b.BindingContext is RouteShopItem row && row.ShopName == shop).SendClicked());

    [Fact]
    public async Task The_day_is_checked_in_then_out_where_he_stands_and_closes()
    {
        var ravi = await RaviAsync(_ => Shop("Sai Stores", Lat));

        await TapAsync("Check in");
        Assert.Contains("Checked in", (await ScreenAsync()).Texts);
        await TapAsync("Check out");

        var texts = (await ScreenAsync()).Texts;
        Assert.Contains("Your day is closed", texts);
        Assert.Contains("At Sai Stores", texts);
        Assert.False(await ReadAsync(() => Vm<TodayRouteViewModel>().CheckIn.CanAct));
        lock (app.Store.Gate)
            Assert.NotNull(app.Store.DayOf(ravi, Ist.Today)?.CheckedOutAt);
    }

    [Fact]
    public async Task Todays_beat_is_the_one_on_todays_ist_weekday_its_shops_in_call_order_then_every_other_shop()
    {
        // The weekday number (0 = Sunday) of today in IST, the day the schedules are matched
        // against.
        var today = (int)Ist.Today.DayOfWeek;
        SalesRoute kothrud = null!;
        await RaviAsync(ravi =>
        {
            var (sai, ganesh, laxmi, om) = (Shop("Sai Stores"), Shop("Ganesh Traders"), Shop("Laxmi General"), Shop("Om Kirana"));
            Shop("Navin Pending", status: ShopApprovalStatus.Pending);
            // (today + 3) % 7 is three days on, wrapping past Saturday. For example, if today is
            // Friday (5), this beat is walked on Monday (1), so it is not today's.
            Beat("Aundh", ravi, [(today + 3) % 7], laxmi);
            // This beat is scheduled today but assigned to someone else, so it must not be picked
            // as his beat.
            Beat("Baner", app.Person("Sita Devi"), [today], om);
            kothrud = Beat("Kothrud", ravi, [today], sai, ganesh);
        });

        Assert.Equal("Kothrud", await ReadAsync(() => Vm<TodayRouteViewModel>().RouteName));
        // The beat's shops come first in call order, then every other approved shop by name,
        // including a shop on another person's beat. The pending shop is left out.
        Assert.Equal(["Sai Stores", "Ganesh Traders", "Laxmi General", "Om Kirana"], await ShopsAsync<TodayRouteViewModel>(vm => vm.Shops));

        // Moving the beat to tomorrow leaves no beat for today, so after a reload the whole list
        // falls back to name order.
        lock (app.Store.Gate)
            kothrud.Schedules = [new SalesRouteSchedule { DayOfWeek = (DayOfWeek)((today + 1) % 7) }];
        await DoAsync(() => Vm<TodayRouteViewModel>().LoadCommand.Execute(null));
        Assert.Equal("No route scheduled today", await ReadAsync(() => Vm<TodayRouteViewModel>().RouteName));
        Assert.Equal(["Ganesh Traders", "Laxmi General", "Om Kirana", "Sai Stores"], await ShopsAsync<TodayRouteViewModel>(vm => vm.Shops));
    }

    [Fact]
    public async Task All_his_shops_are_listed_and_searched_by_name()
    {
        await RaviAsync(ravi => Beat("Kothrud", ravi, [1], Shop("Sai Stores"), Shop("Ganesh Traders")));
        // This shop is added after sign-in and belongs to no beat; it still appears once the Shops
        // page loads.
        Shop("Sainath Dairy");
        await MenuAsync("Shops");
        Assert.Equal(["Ganesh Traders", "Sai Stores", "Sainath Dairy"], await ShopsAsync<FieldShopsViewModel>(vm => vm.Shops));

        // The lower-case search "sai" matches the two names beginning with "Sai", so matching
        // ignores case, and the third shop drops out.
        await TypeAsync("Search shops — type 3+ letters of the name", "sai");
        Assert.Equal(["Sai Stores", "Sainath Dairy"], await ShopsAsync<FieldShopsViewModel>(vm => vm.Shops));
    }

    [Fact]
    public async Task A_shops_details_and_its_place_on_the_map_open_from_todays_beat_and_from_his_list()
    {
        await RaviAsync(ravi => Beat("Kothrud", ravi, [(int)Ist.Today.DayOfWeek], Shop("Sai Stores"), Shop("Ganesh Traders", Lat)));
        // The same steps run from both tabs. route is the location each tab shows before, and
        // after, the map tap.
        foreach (var (tab, route) in new[] { ("Today", "//fieldtoday"), ("Shops", "//fieldshops") })
        {
            await MenuAsync(tab);
            // Drains reports left over from earlier steps, so the next assertion sees only what
            // the map tap produced.
            Headless.TakeReports();
            await TapOnShopAsync("📍 Map", "Ganesh Traders");
            // Tapping Map reports a map request for the shop at the test position and leaves
            // navigation where it was.
            Assert.Equal(["map: 18.5204,73.8567 Ganesh Traders (None)"], Headless.TakeReports());
            Assert.Equal(route, (await ScreenAsync()).Location);

            await TapOnShopAsync("Details", "Sai Stores");

            var (location, texts) = await ScreenAsync();
            Assert.Equal(route + "/shopdetail", location);
            // Keeps only these four texts, so other page content does not matter while their order
            // is still checked.
            Assert.Equal(["Sai Stores", "Approved", "Beat: Kothrud", "No GPS location saved yet."], texts.Where(t => t is "Sai Stores" or "Approved"
                or "Beat: Kothrud" or "No GPS location saved yet.").ToList());
        }
    }

    [Fact]
    public async Task A_shop_registered_where_he_stands_waits_for_approval_and_offline_is_not_sent()
    {
        var ravi = await RaviAsync();
        await TapAsync("Register shop");
        // The form fields are set on the view model directly rather than typed into entries.
        await DoAsync(() => (Vm<NewShopViewModel>().ShopName, Vm<NewShopViewModel>().Phone, Vm<NewShopViewModel>().Category) =
            ("Laxmi General", "98220 00003", "Grocery"));
        // With the phone offline, saving shows the connection message and nothing reaches the
        // store.
        Headless.Online = false;
        await TapAsync("Save shop");
        Assert.Contains("This phone has no internet connection. Connect to mobile data or Wi-Fi and try again.", (await ScreenAsync()).Texts);
        lock (app.Store.Gate)
            Assert.Empty(app.Store.Shops);

        Headless.Online = true;
        await TapAsync("Save shop");
        Assert.Equal(["Shop registered"], await DialogsAsync());
        await AnswerAsync("OK");
        lock (app.Store.Gate)
        {
            // The shop is stored as pending, registered by the signed-in user, at his GPS
            // latitude, with the chosen category.
            var shop = Assert.Single(app.Store.Shops);
            Assert.Equal(("Laxmi General", ShopApprovalStatus.Pending, ravi, Lat, "Grocery"),
                (shop.ShopName, shop.ApprovalStatus, shop.RegisteredByUserId, shop.Latitude, shop.Category));
        }
        // A pending shop does not appear on today's list.
        Assert.Empty(await ShopsAsync<TodayRouteViewModel>(vm => vm.Shops));
    }

    [Fact]
    public async Task A_shops_location_is_taken_once_at_its_door()
    {
        var ganesh = 0;
        // The id is captured from inside the set-up lambda so the service call below can name the
        // same shop.
        await RaviAsync(ravi => Beat("Kothrud", ravi, [(int)Ist.Today.DayOfWeek], ganesh = Shop("Ganesh Traders")));
        // Tapping the first shop card opens its details, where the location can be set.
        await DoAsync(() => Shown().OfType<Frame>().First(f => f.BindingContext is RouteShopItem).Tap());
        await TapAsync("Set shop location");

        Assert.Equal(["Shop location saved"], await DialogsAsync());
        lock (app.Store.Gate)
            Assert.Equal((Lat, Lng), (app.Store.Shops[0].Latitude!.Value, app.Store.Shops[0].Longitude!.Value));
        // The phone moves 0.01 degrees north, and the capture is called on the service directly.
        // It is refused and the stored latitude stays as first set.
        Headless.Gps = new Location(Lat + 0.01, Lng) { Accuracy = 10 };
        var again = await app.App.Services.GetRequiredService<IOrderCaptureService>().CaptureShopLocationAsync(ganesh, "Ganesh Traders");
        Assert.Equal((CaptureDispatch.Refused, "Ganesh Traders already has its location; it is fixed once set."), (again.Dispatch.Dispatch, again.Dispatch.Message));
        lock (app.Store.Gate)
            Assert.Equal(Lat, app.Store.Shops[0].Latitude);
    }

    [Fact]
    public async Task A_no_sale_visit_is_recorded_once_with_its_reason()
    {
        await RaviAsync(ravi => Beat("Kothrud", ravi, [(int)Ist.Today.DayOfWeek], Shop("Sai Stores", Lat)));
        await TapOnShopAsync("No sale", "Sai Stores");
        // Choosing "Something else" is followed by a prompt for a note; closing that prompt with
        // text supplies the note.
        await AnswerAsync("Something else");
        await DoAsync(() => Headless.OpenDialogs.Single(d => d.Kind == "prompt").Close("Owner at a wedding"));

        Assert.Equal(["Visit recorded"], await DialogsAsync());
        FieldVisit visit;
        lock (app.Store.Gate)
            visit = Assert.Single(app.Store.Visits);
        // DistanceMetres is 0 because the shop stands exactly at the phone's position.
        Assert.Equal((VisitNoSaleReason.Other, "Owner at a wedding", 0d), (visit.Reason, visit.Note, visit.DistanceMetres));
        Guid sentAs;
        // The client ref id the visit was pushed under. Resending with the same id but a different
        // note returns the existing visit's server id and still leaves a single visit.
        lock (app.Store.Gate)
            sentAs = app.Store.Pushed.Keys.Single(k => k.Kind == "visit").ClientRefId;
        var resent = await app.App.Services.GetRequiredService<ICaptureSender>().SendVisitAsync(
            new SyncVisitDto(sentAs, visit.ShopId, Lat, Lng, 10, VisitNoSaleReason.Other, "again", DateTime.UtcNow), "the visit");
        Assert.Equal((CaptureDispatch.Sent, visit.Id, "The visit was already with the office."), (resent.Dispatch, resent.ServerId, resent.Message));
        lock (app.Store.Gate)
            Assert.Single(app.Store.Visits);
    }

    [Fact]
    public async Task Todays_beat_opens_on_the_map()
    {
        await RaviAsync(ravi => Beat("Kothrud", ravi, [(int)Ist.Today.DayOfWeek], Shop("Sai Stores", Lat), Shop("Ganesh Traders"), Shop("Om Kirana", Lat + 0.01)));
        await TapAsync("Map");

        Assert.Equal("//fieldtoday/fieldmap", (await ScreenAsync()).Location);
        // Only shops with a position become stops, in beat order; the one without is counted as
        // unlocated.
        Assert.Equal(["Sai Stores", "Om Kirana"], await ReadAsync(() => Vm<FieldMapViewModel>().Stops.Select(s => s.Name).ToList()));
        Assert.Equal(1, await ReadAsync(() => Vm<FieldMapViewModel>().UnlocatedCount));
    }

    [Fact]
    public async Task Pings_reach_the_server_while_tracking_is_on_and_are_dropped_once_it_is_off()
    {
        var ravi = await RaviAsync();
        // Polls up to 100 times at 100 ms, about ten seconds, until the first ping arrives. The
        // unlocked Count read only decides whether to keep waiting.
        for (var wait = 0; wait < 100 && app.Store.Pings.Count == 0; wait++)
            await Task.Delay(100);
        lock (app.Store.Gate)
        {
            Assert.Equal((ravi, Lat, Lng), (app.Store.Pings.Single().UserId, app.Store.Pings[0].Latitude, app.Store.Pings[0].Longitude));
            // Switching the user's location_tracking override off makes the next push accept zero
            // pings and store none.
            app.Store.Users.Single(u => u.Id == ravi).FeatureOverrides["location_tracking"] = false;
        }

        var answer = await app.App.Services.GetRequiredService<IApiService>().PostAsync<SyncPushResponse>("field/sync/push",
            new SyncPushRequest(null!, null!, null!, [new SyncPingDto(Lat, Lng, 10, DateTime.UtcNow, 80)]));
        Assert.Equal(0, answer!.PingsAccepted);
        lock (app.Store.Gate)
            Assert.Single(app.Store.Pings);
    }
}

/// <summary>Whether the phone is at a shop, when a shop's location may be taken, and how often pings go.</summary>
public class FieldDayRuleTests : IDisposable
{
    /// <summary>
    /// Metre is one metre in degrees of latitude, so Lat + 300 * Metre is 300 m north, matching the
    /// "300m away" message below.
    /// </summary>
    private const double Lat = 18.5204, Lng = 73.8567, Metre = 1 / 111_195d;

    public void Dispose() => Headless.Gps = null;

    /// <summary>
    /// Every service built here has a 100 m geofence radius. The default PushApi answers null to
    /// every post.
    /// </summary>
    private static OrderCaptureService Capture(PushApi? api = null) =>
        new(new HeldReference(new CachedSettings { OrderGeofenceRadiusMetres = 100 }), new CaptureSender(api ?? new PushApi(_ => null)));

    [Fact]
    public async Task At_the_shop_is_within_the_radius_after_allowing_the_fixs_accuracy_up_to_the_radius()
    {
        // With 60 m accuracy, 150 m less 60 is 90, inside the radius, while 300 m less 60 is 240,
        // too far. With 500 m accuracy the allowance stops at the 100 m radius, so 250 less 100 is
        // 150, still too far.
        Headless.Gps = new Location(Lat, Lng) { Accuracy = 60 };
        var near = await Capture().CheckGeofenceAsync(Lat + 150 * Metre, Lng);
        var far = await Capture().CheckGeofenceAsync(Lat + 300 * Metre, Lng);
        var unplaced = await Capture().CheckGeofenceAsync(null, null);
        Headless.Gps = new Location(Lat, Lng) { Accuracy = 500 };
        var coarse = await Capture().CheckGeofenceAsync(Lat + 250 * Metre, Lng);
        Headless.Gps = null;
        var blind = await Capture().CheckGeofenceAsync(Lat, Lng);

        Assert.True(near.CanCapture);
        Assert.Equal((GeofenceResult.TooFar, "You are 300m away. Move within 100m of the shop to take an order."), (far.Result, far.Message));
        Assert.Equal(GeofenceResult.TooFar, coarse.Result);
        Assert.Equal(GeofenceResult.ShopHasNoLocation, unplaced.Result);
        Assert.Equal(GeofenceResult.LocationUnavailable, blind.Result);
    }

    [Fact]
    public async Task A_shops_location_is_not_taken_from_a_fix_rougher_than_the_radius_or_100_m()
    {
        var api = new PushApi(_ => PushApi.Answer(SyncOutcome.Updated, 3));
        // A 101 m fix is refused and not sent, while 100 m is accepted, so the limit includes 100.
        // Here the radius and 100 m are the same value.
        Headless.Gps = new Location(Lat, Lng) { Accuracy = 101 };
        var rough = await Capture(api).CaptureShopLocationAsync(3, "Sai Stores");
        Headless.Gps = new Location(Lat, Lng) { Accuracy = 100 };
        var fine = await Capture(api).CaptureShopLocationAsync(3, "Sai Stores");

        Assert.Equal((false, GeofenceResult.FixTooCoarse, CaptureDispatch.NotSent), (rough.Captured, rough.Check.Result, rough.Dispatch.Dispatch));
        Assert.True(fine.Captured);
        var sent = Assert.Single(((SyncPushRequest)Assert.Single(api.Posted)).ShopLocations!);
        Assert.Equal((3, Lat), (sent.ShopId, sent.Latitude));
    }

    /// <summary>A phone signed in with every feature, whose platform leaves the schedule to the service's caller.</summary>
    private sealed class TrackedPhone : IAuthStateService, IFeatureStateService, IBackgroundLocationController
    {
        public TimeSpan? Interval { get; private set; }
        public Task<bool> IsAuthenticatedAsync() => Task.FromResult(true);
        public Task SaveTokensAsync(string accessToken, string refreshToken, UserSession user) => Task.CompletedTask;
        public Task<UserSession?> GetCurrentUserAsync() => Task.FromResult<UserSession?>(null);
        public Task ClearAsync() => Task.CompletedTask;
        public IReadOnlySet<string> Current { get; } = new HashSet<string>();
        public Task<IReadOnlySet<string>> RefreshAsync() => Task.FromResult(Current);
        public void Clear() { }
        public Task<bool> EnsurePermissionAsync() => Task.FromResult(true);
        public Task<bool> StartAsync(TimeSpan interval, Func<TrackedPosition, Task> onPosition)
        {
            // Stores the interval the service asked for, so the test can read the clamped value,
            // and reports that starting succeeded.
            Interval = interval;
            return Task.FromResult(true);
        }
        public Task StopAsync() => Task.CompletedTask;
        /// <summary>
        /// Every position is (Lat, Lng) with 8 m accuracy, and the battery reads 80; the posted
        /// ping must carry these values.
        /// </summary>
        public Task<TrackedPosition?> GetPositionAsync(CancellationToken ct = default) => Task.FromResult<TrackedPosition?>(new(Lat, Lng, 8));
        public int? BatteryPercent() => 80;
    }

    private static (LocationTrackingService, TrackedPhone) Tracking(PushApi api, int seconds, bool enabled = true)
    {
        var phone = new TrackedPhone();
        // One stub serves as the auth, feature and background-location collaborators.
        return (new LocationTrackingService(new HeldReference(new CachedSettings { TrackingEnabled = enabled, PingIntervalSeconds = seconds }),
            api, phone, phone, phone), phone);
    }

    [Fact]
    public async Task Pings_go_at_the_interval_clamped_to_a_minute_and_an_hour_and_not_twice_within_half_of_it()
    {
        var api = new PushApi(_ => null);
        // 10 s must clamp up to one minute and 99,999 s down to one hour. The disabled tracker
        // must never start.
        var (fast, fastPhone) = Tracking(api, 10);
        var (slow, slowPhone) = Tracking(api, 99_999);
        var (off, _) = Tracking(api, 300, enabled: false);
        foreach (var tracking in new[] { fast, slow, off })
            await tracking.StartAsync();
        // The second call comes straight after the first, within half the interval, so only one
        // ping is posted.
        await fast.RecordOnceAsync();
        await fast.RecordOnceAsync();
        await off.RecordOnceAsync();

        Assert.Equal((TimeSpan.FromMinutes(1), TimeSpan.FromHours(1), false), (fastPhone.Interval!.Value, slowPhone.Interval!.Value, off.IsTracking));
        // Exactly one post holding exactly one ping: the second fast call and the disabled tracker
        // add nothing.
        var ping = Assert.Single(Assert.Single(api.Posted.Cast<SyncPushRequest>()).Pings);
        Assert.Equal((Lat, Lng, 8d, 80), (ping.Latitude, ping.Longitude, ping.AccuracyMetres!.Value, ping.BatteryPercent!.Value));
    }
}
