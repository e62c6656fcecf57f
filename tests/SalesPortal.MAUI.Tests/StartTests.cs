/*
 * Checks that the app's dependency injection and navigation fit together. After signing in, every
 * page type in the two route tables and every registered view model must resolve from the app's
 * services. Then each route is navigated to and must show its page. The tables are copies of
 * AppShell.xaml's items and App.RegisterRoutes, so a route added there without an entry here goes
 * unchecked. Pushed routes are visited before shell routes because each one is checked by popping
 * back to the manager board.
 */
using Maui.StandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.Pages;
using Xunit.Abstractions;
using static SalesPortal.MAUI.Tests.AppFixture;

namespace SalesPortal.MAUI.Tests;

/// <summary>The start: every page and view model the app registers resolves, and every route opens its page.</summary>
[Collection(AppCollection.Name)]
public class StartTests(AppFixture app, ITestOutputHelper output)
{
    /// <summary>AppShell.xaml's items.</summary>
    private static readonly (string Route, Type Page)[] ShellRoutes =
    [
        ("dashboard", typeof(DashboardPage)), ("quotes", typeof(QuotesPage)), ("followups", typeof(FollowUpsPage)),
        ("clients", typeof(ClientsPage)), ("profile", typeof(ProfilePage)), ("fieldtoday", typeof(TodayRoutePage)),
        ("fieldshops", typeof(FieldShopsPage)), ("fieldprofile", typeof(ProfilePage)), ("mgrboard", typeof(ManagerBoardPage)),
        ("orderbook", typeof(OrderBookPage)), ("adminshops", typeof(AdminShopsPage)), ("mgrapprovals", typeof(ManagerApprovalsPage)),
        ("mgroutstanding", typeof(ManagerOutstandingPage)), ("deliveries", typeof(DeliveriesPage)),
        ("deliveryprofile", typeof(ProfilePage)), ("login", typeof(LoginPage)),
    ];

    /// <summary>App.RegisterRoutes: pages pushed by route.</summary>
    private static readonly (string Route, Type Page)[] PushedRoutes =
    [
        ("forgot-password", typeof(ForgotPasswordPage)), ("quotes/detail", typeof(QuoteDetailPage)),
        ("quotes/create", typeof(CreateQuotePage)), ("fieldorder", typeof(OrderEntryPage)),
        ("fieldnewshop", typeof(NewShopPage)), ("deliverydetail", typeof(DeliveryDetailPage)),
        ("delivereddrop", typeof(DeliveredDropPage)), ("delivereddrops", typeof(DeliveriesPage)),
        ("fieldmap", typeof(FieldMapPage)), ("adminshopedit", typeof(AdminShopEditPage)),
        ("adminstaff", typeof(AdminStaffPage)), ("adminrolepermissions", typeof(AdminRolePermissionsPage)),
        ("adminfieldsettings", typeof(AdminFieldSettingsPage)), ("admintracking", typeof(AdminTrackingPage)),
        ("adminactivity", typeof(AdminActivityPage)), ("adminstaffactivity", typeof(AdminStaffActivityPage)),
        ("adminstafftrail", typeof(AdminStaffTrailPage)), ("livestaffmap", typeof(LiveStaffMapPage)),
        ("shopdetail", typeof(ShopDetailPage)), ("adminuserpermissions", typeof(AdminUserPermissionsPage)),
        ("adminstaffedit", typeof(AdminStaffEditPage)), ("adminroutes", typeof(AdminRoutesPage)),
        ("adminrouteedit", typeof(AdminRouteEditPage)), ("adminrouteshops", typeof(AdminRouteShopsPage)),
        ("adminvehicles", typeof(AdminVehiclesPage)), ("adminvehicleedit", typeof(AdminVehicleEditPage)),
        ("adminstock", typeof(AdminStockPage)), ("adminstockitem", typeof(AdminStockItemPage)),
        ("adminstockentry", typeof(AdminStockEntryPage)), ("adminattendance", typeof(AdminAttendancePage)),
        ("adminattendancemonth", typeof(AdminAttendanceMonthPage)), ("adminattendancestaff", typeof(AdminAttendanceStaffPage)),
        ("adminattendancestaffedit", typeof(AdminAttendanceStaffEditPage)), ("adminattendancesettings", typeof(AdminAttendanceSettingsPage)),
        ("myattendance", typeof(MyAttendancePage)), ("adminreturnreasons", typeof(AdminReturnReasonsPage)),
        ("adminreturnreasonedit", typeof(AdminReturnReasonEditPage)), ("adminproducts", typeof(AdminProductsPage)),
        ("adminproductedit", typeof(AdminProductEditPage)), ("adminproductprices", typeof(AdminProductPricesPage)),
        ("adminproductpriceedit", typeof(AdminProductPriceEditPage)), ("adminmandatoryskus", typeof(AdminMandatorySkusPage)),
        ("adminoffers", typeof(AdminOffersPage)), ("adminofferedit", typeof(AdminOfferEditPage)),
        ("adminmandatoryskuedit", typeof(AdminMandatorySkuEditPage)), ("shoporders", typeof(ShopOrdersPage)),
        ("shoporderdetail", typeof(ShopOrderDetailPage)), ("orderedit", typeof(OrderEditPage)),
        ("deliveryplanner", typeof(DeliveryPlannerPage)), ("orderreturn", typeof(OrderReturnPage)),
        ("returnslist", typeof(ReturnsListPage)), ("shoppayment", typeof(ShopPaymentPage)),
        ("shopsettle", typeof(ShopSettlePage)), ("collections", typeof(CollectionsPage)),
        ("allorders", typeof(OrderBookPage)), ("reports", typeof(ReportsHubPage)),
        ("reportview", typeof(ReportViewPage)), ("managehub", typeof(AdminHubPage)),
        ("myprofile", typeof(ProfilePage)), 
    ];

    [Fact]
    public async Task Every_registered_page_and_view_model_resolves_and_every_route_opens_its_page()
    {
        await app.LaunchAsync();
        await SignInAsync();
        // Resolution runs through UiThread.InvokeAsync, so pages and view models are built on the
        // app's UI thread.
        await UiThread.InvokeAsync(() =>
        {
            var services = app.App.Services;
            var registered = services.GetRequiredService<IServiceProviderIsService>();
            // Pages that serve several routes, such as ProfilePage, are resolved once per route.
            foreach (var (_, page) in PushedRoutes.Concat(ShellRoutes))
                Assert.IsAssignableFrom(page, services.GetRequiredService(page));
            // Only types in the app assembly whose names end in ViewModel and that the container
            // reports as registered are resolved, so an unregistered view model is skipped rather
            // than failed.
            foreach (var model in typeof(MauiProgram).Assembly.GetTypes().Where(t => t.Name.EndsWith("ViewModel") && registered.IsService(t)))
                Assert.IsAssignableFrom(model, services.GetRequiredService(model));
        });

        // Each pushed route is opened from the manager board the sign-in landed on and popped with
        // "..", which must return to that board before the next route.
        foreach (var (route, page) in PushedRoutes)
        {
            await GoAsync(route, page);
            await UiThread.InvokeAsync(() => Shell.Current.GoToAsync(".."));
            Assert.IsType<ManagerBoardPage>(await ReadAsync(() => Phone.CurrentPage));
        }
        // Shell routes are absolute ("//" + route) and replace the root, so they come last; the
        // table's last entry is login.
        foreach (var (route, page) in ShellRoutes)
            await GoAsync("//" + route, page);
    }

    /// <summary>
    /// Navigates as the app does and checks the page on screen. What the page's loading does once there is not
    /// this test's business (the server stand-in lacks some areas' endpoints): crashes are written out, dialogs closed.
    /// </summary>
    private async Task GoAsync(string route, Type page)
    {
        // Navigates the way the app does, then waits up to 10 seconds for the UI thread to go idle
        // before reading the current page.
        await UiThread.InvokeAsync(() => Shell.Current.GoToAsync(route));
        await UiThread.WaitIdleAsync(TimeSpan.FromSeconds(10));
        Assert.IsType(page, await ReadAsync(() => Phone.CurrentPage));
        // Crashes from the page's loading are drained and logged instead of failing the test, so
        // one area's missing endpoint does not hide a wrong page elsewhere.
        while (Crashes.TryDequeue(out var crash))
            output.WriteLine($"{route}: {crash.GetType().Name}: {crash.Message}");
        // Each open dialog is logged and closed with no answer, so it cannot block the next
        // navigation.
        foreach (var dialog in Headless.OpenDialogs)
        {
            output.WriteLine($"{route}: dialog {dialog.Title}: {dialog.Message}");
            dialog.Close(null);
        }
    }
}
