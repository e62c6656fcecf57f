/*
 * Starts the app and ties sign-in, navigation, reference data and location tracking together. The
 * constructor checks DeviceSecurity.IsTampered once; a modified install gets a static warning
 * page, and every later lifecycle hook returns early. Otherwise it subscribes to the API's
 * SessionExpired event, registers push routes and builds AppShell. OnStart sends users without a
 * session to login, or paints navigation from cached entitlements and opens the role's root route.
 * It then starts an entitlement refresh, a reference-data load and tracking without awaiting them.
 * A 401 anywhere leads to a single serialised sign-out that tears down state and returns to login.
 */
using System.Collections.Generic;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI;

public partial class App : Application
{
    private readonly IAuthStateService _auth;
    private readonly IFeatureStateService _features;
    private readonly IReferenceData _reference;
    private readonly ILocationTrackingService _tracking;
    /// <summary>
    /// Captured once in the constructor and never updated, so a tampered result holds for the app's
    /// whole lifetime; OnStart and OnResume test it before touching auth, tracking or reference
    /// data.
    /// </summary>
    private readonly bool _tampered;

    // Ensures a burst of 401s triggers exactly one sign-out.
    private readonly SemaphoreSlim _expiryGate = new(1, 1);

    public App(IAuthStateService auth, IFeatureStateService features,
        IReferenceData reference, IApiService api, ILocationTrackingService tracking,
        IThemeService theme)
    {
        InitializeComponent();
        theme.Initialise();
        _auth = auth;
        _features = features;
        _reference = reference;
        _tracking = tracking;

        _tampered = DeviceSecurity.IsTampered;

        // When tampered, MainPage is a plain ContentPage, so Shell.Current is null; the early
        // returns in OnStart and OnResume keep it from ever being used.
        if (_tampered)
        {
            MainPage = TamperedPage();
            // Returning here skips the SessionExpired subscription, route registration and
            // AppShell, so no API-driven sign-out or shell navigation can run on a tampered
            // install.
            return;
        }

        // Subscribed only on the untampered path and never removed, so the handler lives as long
        // as this App instance.
        api.SessionExpired += OnSessionExpired;

        // Detail pages not declared in AppShell can still be pushed by route.
        RegisterRoutes();

        // The shell gets the same auth, API and tracking instances that App holds.
        MainPage = new AppShell(auth, api, tracking);
    }

    private static ContentPage TamperedPage() => new()
    {
        Content = new VerticalStackLayout
        {
            Padding = 32,
            Spacing = 16,
            VerticalOptions = LayoutOptions.Center,
            Children =
            {
                new Label
                {
                    Text = "This copy of the app has been modified",
                    FontSize = 20, FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                },
                new Label
                {
                    Text = "For your security it cannot be used. Please uninstall it and install "
                         + "the app again from the official download page.",
                    HorizontalTextAlignment = TextAlignment.Center,
                },
            }
        }
    };

    /// <summary>
    /// Runs in the constructor, before OnStart navigates anywhere, so every name below is
    /// resolvable by the time any GoToAsync uses it.
    /// </summary>
    private static void RegisterRoutes()
    {
        // Detail and form pages reached by navigation, not from a tab bar.
        Routing.RegisterRoute("forgot-password", typeof(Pages.ForgotPasswordPage));
        Routing.RegisterRoute("quotes/detail", typeof(Pages.QuoteDetailPage));
        Routing.RegisterRoute("quotes/create", typeof(Pages.CreateQuotePage));
        Routing.RegisterRoute("fieldorder", typeof(Pages.OrderEntryPage));
        Routing.RegisterRoute("fieldnewshop", typeof(Pages.NewShopPage));
        Routing.RegisterRoute("deliverydetail", typeof(Pages.DeliveryDetailPage));
        Routing.RegisterRoute("delivereddrop", typeof(Pages.DeliveredDropPage));
        Routing.RegisterRoute("delivereddrops", typeof(Pages.DeliveriesPage));
        Routing.RegisterRoute("fieldmap", typeof(Pages.FieldMapPage));
        Routing.RegisterRoute("adminshopedit", typeof(Pages.AdminShopEditPage));
        Routing.RegisterRoute("adminstaff", typeof(Pages.AdminStaffPage));
        Routing.RegisterRoute("adminrolepermissions", typeof(Pages.AdminRolePermissionsPage));
        Routing.RegisterRoute("adminfieldsettings", typeof(Pages.AdminFieldSettingsPage));
        Routing.RegisterRoute("admintracking", typeof(Pages.AdminTrackingPage));
        Routing.RegisterRoute("adminactivity", typeof(Pages.AdminActivityPage));
        Routing.RegisterRoute("adminstaffactivity", typeof(Pages.AdminStaffActivityPage));
        Routing.RegisterRoute("adminstafftrail", typeof(Pages.AdminStaffTrailPage));
        Routing.RegisterRoute("livestaffmap", typeof(Pages.LiveStaffMapPage));
        Routing.RegisterRoute("shopdetail", typeof(Pages.ShopDetailPage));
        Routing.RegisterRoute("adminuserpermissions", typeof(Pages.AdminUserPermissionsPage));
        Routing.RegisterRoute("adminstaffedit", typeof(Pages.AdminStaffEditPage));
        Routing.RegisterRoute("adminroutes", typeof(Pages.AdminRoutesPage));
        Routing.RegisterRoute("adminrouteedit", typeof(Pages.AdminRouteEditPage));
        Routing.RegisterRoute("adminrouteshops", typeof(Pages.AdminRouteShopsPage));
        Routing.RegisterRoute("adminvehicles", typeof(Pages.AdminVehiclesPage));
        Routing.RegisterRoute("adminvehicleedit", typeof(Pages.AdminVehicleEditPage));
        Routing.RegisterRoute("adminstock", typeof(Pages.AdminStockPage));
        Routing.RegisterRoute("adminstockitem", typeof(Pages.AdminStockItemPage));
        Routing.RegisterRoute("adminstockentry", typeof(Pages.AdminStockEntryPage));
        Routing.RegisterRoute("adminattendance", typeof(Pages.AdminAttendancePage));
        Routing.RegisterRoute("adminattendancemonth", typeof(Pages.AdminAttendanceMonthPage));
        Routing.RegisterRoute("adminattendancestaff", typeof(Pages.AdminAttendanceStaffPage));
        Routing.RegisterRoute("adminattendancestaffedit", typeof(Pages.AdminAttendanceStaffEditPage));
        Routing.RegisterRoute("adminattendancesettings", typeof(Pages.AdminAttendanceSettingsPage));
        Routing.RegisterRoute("myattendance", typeof(Pages.MyAttendancePage));
        Routing.RegisterRoute("adminreturnreasons", typeof(Pages.AdminReturnReasonsPage));
        Routing.RegisterRoute("adminreturnreasonedit", typeof(Pages.AdminReturnReasonEditPage));
        Routing.RegisterRoute("adminproducts", typeof(Pages.AdminProductsPage));
        Routing.RegisterRoute("adminproductedit", typeof(Pages.AdminProductEditPage));
        Routing.RegisterRoute("adminproductprices", typeof(Pages.AdminProductPricesPage));
        Routing.RegisterRoute("adminproductpriceedit", typeof(Pages.AdminProductPriceEditPage));
        Routing.RegisterRoute("adminmandatoryskus", typeof(Pages.AdminMandatorySkusPage));
        Routing.RegisterRoute("adminoffers", typeof(Pages.AdminOffersPage));
        
        Routing.RegisterRoute("adminofferedit", typeof(Pages.AdminOfferEditPage));
Routing.RegisterRoute("adminmandatoryskuedit", typeof(Pages.AdminMandatorySkuEditPage));
        Routing.RegisterRoute("shoporders", typeof(Pages.ShopOrdersPage));
        Routing.RegisterRoute("shoporderdetail", typeof(Pages.ShopOrderDetailPage));
        Routing.RegisterRoute("orderedit", typeof(Pages.OrderEditPage));
        Routing.RegisterRoute("deliveryplanner", typeof(Pages.DeliveryPlannerPage));
        Routing.RegisterRoute("orderreturn", typeof(Pages.OrderReturnPage));
        Routing.RegisterRoute("returnslist", typeof(Pages.ReturnsListPage));
        Routing.RegisterRoute("shoppayment", typeof(Pages.ShopPaymentPage));
        Routing.RegisterRoute("shopsettle", typeof(Pages.ShopSettlePage));
        Routing.RegisterRoute("collections", typeof(Pages.CollectionsPage));
        Routing.RegisterRoute("allorders", typeof(Pages.OrderBookPage));
        Routing.RegisterRoute("reports", typeof(Pages.ReportsHubPage));
        Routing.RegisterRoute("reportview", typeof(Pages.ReportViewPage));
        Routing.RegisterRoute("managehub", typeof(Pages.AdminHubPage));
        Routing.RegisterRoute("myprofile", typeof(Pages.ProfilePage));
    }

    /// <summary>
    /// The tampered check comes first because Shell.Current is null on the warning page.
    /// </summary>
    protected override async void OnStart()
    {
        base.OnStart();
        if (_tampered)
        {
            return;
        }

        // A session with no resolvable user below is treated the same as no session: both land on
        // the login route.
        if (!await _auth.IsAuthenticatedAsync())
        {
            await Shell.Current.GoToAsync("//login");
            return;
        }

        var user = await _auth.GetCurrentUserAsync();
        if (user is null)
        {
            await Shell.Current.GoToAsync("//login");
            return;
        }

        // Paint nav from the cached entitlements, then go there immediately.
        // Waiting on the network here would leave a signed-in user on the
        // login screen until the first request happens to succeed.
        var cached = _features.Current;
        if (Shell.Current is AppShell shell)
        {
            // Only this first paint passes the user's name; the later repaint in
            // RefreshEntitlementsAsync calls Apply without it.
            shell.Apply(user.Role, cached, user.FullName);
        }

        // RootRouteFor picks the start route from role and cached entitlements, so the user lands
        // on a usable page even if the network is down.
        await Shell.Current.GoToAsync(AppShell.RootRouteFor(user.Role, cached));

        // Nav repaints once the fresh list arrives, and only if it changed.
        _ = RefreshEntitlementsAsync(user.Role);
        // Started without awaiting, alongside the refresh and tracking start, so OnStart finishes
        // while all three are still running.
        _ = WarmAsync();
        _ = _tracking.StartAsync();
    }

    // A 401 anywhere reaches here. Without this the user would be left
    // staring at a page that only fails when used.
    private async void OnSessionExpired(object? sender, EventArgs e)
    {
        // The gate is held across the whole teardown. For example, with three overlapping 401s the
        // first signs out, and the other two then find no session and return.
        await _expiryGate.WaitAsync();
        try
        {
            // A background poll and the tab that started it can both report it.
            if (!await _auth.IsAuthenticatedAsync())
            {
                return;
            }
            // All three steps finish before the gate is released, so a waiting caller only ever
            // sees the fully cleared state.
            await _tracking.StopAsync();
            _reference.Invalidate();
            await _auth.ClearAsync();
            // The event can be raised off the UI thread, so navigation and the alert are posted to
            // it. The post is not awaited, so the gate is released before the navigation runs.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Shell.Current can be null by the time the posted work runs; nothing is done
                // then.
                if (Shell.Current is null)
                {
                    return;
                }
                await Shell.Current.GoToAsync("//login");
                await Shell.Current.DisplayAlert(
                    "Signed out", "You have been signed out of this device. Please sign in again.", "OK");
            });
        }
        finally
        {
            _expiryGate.Release();
        }
    }

    // Cached entitlements paint nav immediately; this trues it up and repaints
    // only if something actually moved, so a slow or dead connection never
    // resets navigation the user is using.
    private async Task RefreshEntitlementsAsync(UserRole role)
    {
        // The current list is copied into a new set before refreshing, so the comparison is not
        // affected if RefreshAsync changes what _features.Current returns.
        var before = new HashSet<string>(_features.Current);
        var after = await _features.RefreshAsync();
        // Order and duplicates are ignored: before {a, b} and after {b, a} match, so nothing
        // happens. An after of {a} differs and triggers the repaint.
        if (before.SetEquals(after))
        {
            return;
        }
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (Shell.Current is AppShell current)
            {
                current.Apply(role, after);
            }
            // Runs even when Shell.Current is not an AppShell, and sends the user back to the root
            // route for the new entitlements, leaving whatever page they were on.
            await Shell.Current.GoToAsync(AppShell.RootRouteFor(role, after));
        });
    }

    /// <summary>
    /// Only the base call; tracking is left running while the app sleeps.
    /// </summary>
    protected override void OnSleep()
    {
        base.OnSleep();
    }

    protected override void OnResume()
    {
        base.OnResume();
        if (_tampered)
        {
            return;
        }
        // Cached reference data is dropped on every resume, tracking is started again, and one
        // location record is taken right away.
        _reference.Invalidate();
        _ = _tracking.StartAsync();
        _ = _tracking.RecordOnceAsync();
    }

    private async Task WarmAsync()
    {
        try
        {
            // The result is discarded; the call is made only for its effect on _reference. Only
            // FieldOfflineException is caught below.
            await _reference.GetAsync(IReferenceData.Fresh);
        }
        catch (FieldOfflineException)
        {
            // No connection at launch is the normal case here.
        }
    }
}
