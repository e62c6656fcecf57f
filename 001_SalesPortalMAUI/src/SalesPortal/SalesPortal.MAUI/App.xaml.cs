using System.Collections.Generic;
using H = SalesPortal.MAUI.Pages;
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

        if (_tampered)
        {
            MainPage = TamperedPage();
            return;
        }

        api.SessionExpired += OnSessionExpired;

        // Detail pages not declared in AppShell can still be pushed by route.
        RegisterRoutes();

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

    private static void RegisterRoutes()
    {
        // Detail and form pages reached by navigation, not from a tab bar.
        Routing.RegisterRoute("forgot-password", typeof(H.ForgotPasswordPage));
        Routing.RegisterRoute("quotes/detail", typeof(H.QuoteDetailPage));
        Routing.RegisterRoute("quotes/create", typeof(H.CreateQuotePage));
        Routing.RegisterRoute("fieldorder", typeof(H.OrderEntryPage));
        Routing.RegisterRoute("fieldnewshop", typeof(H.NewShopPage));
        Routing.RegisterRoute("deliverydetail", typeof(H.DeliveryDetailPage));
        Routing.RegisterRoute("delivereddrop", typeof(H.DeliveredDropPage));
        Routing.RegisterRoute("delivereddrops", typeof(H.DeliveriesPage));
        Routing.RegisterRoute("fieldmap", typeof(H.FieldMapPage));
        Routing.RegisterRoute("adminshopedit", typeof(H.AdminShopEditPage));
        Routing.RegisterRoute("adminstaff", typeof(H.AdminStaffPage));
        Routing.RegisterRoute("adminrolepermissions", typeof(H.AdminRolePermissionsPage));
        Routing.RegisterRoute("adminfieldsettings", typeof(H.AdminFieldSettingsPage));
        Routing.RegisterRoute("admintracking", typeof(H.AdminTrackingPage));
        Routing.RegisterRoute("adminactivity", typeof(H.AdminActivityPage));
        Routing.RegisterRoute("adminstaffactivity", typeof(H.AdminStaffActivityPage));
        Routing.RegisterRoute("adminstafftrail", typeof(H.AdminStaffTrailPage));
        Routing.RegisterRoute("livestaffmap", typeof(H.LiveStaffMapPage));
        Routing.RegisterRoute("shopdetail", typeof(H.ShopDetailPage));
        Routing.RegisterRoute("adminuserpermissions", typeof(H.AdminUserPermissionsPage));
        Routing.RegisterRoute("adminstaffedit", typeof(H.AdminStaffEditPage));
        Routing.RegisterRoute("adminroutes", typeof(H.AdminRoutesPage));
        Routing.RegisterRoute("adminrouteedit", typeof(H.AdminRouteEditPage));
        Routing.RegisterRoute("adminrouteshops", typeof(H.AdminRouteShopsPage));
        Routing.RegisterRoute("adminvehicles", typeof(H.AdminVehiclesPage));
        Routing.RegisterRoute("adminvehicleedit", typeof(H.AdminVehicleEditPage));
        Routing.RegisterRoute("adminstock", typeof(H.AdminStockPage));
        Routing.RegisterRoute("adminstockitem", typeof(H.AdminStockItemPage));
        Routing.RegisterRoute("adminstockentry", typeof(H.AdminStockEntryPage));
        Routing.RegisterRoute("adminattendance", typeof(H.AdminAttendancePage));
        Routing.RegisterRoute("adminattendancemonth", typeof(H.AdminAttendanceMonthPage));
        Routing.RegisterRoute("adminattendancestaff", typeof(H.AdminAttendanceStaffPage));
        Routing.RegisterRoute("adminattendancestaffedit", typeof(H.AdminAttendanceStaffEditPage));
        Routing.RegisterRoute("adminattendancesettings", typeof(H.AdminAttendanceSettingsPage));
        Routing.RegisterRoute("myattendance", typeof(H.MyAttendancePage));
        Routing.RegisterRoute("adminreturnreasons", typeof(H.AdminReturnReasonsPage));
        Routing.RegisterRoute("adminreturnreasonedit", typeof(H.AdminReturnReasonEditPage));
        Routing.RegisterRoute("adminproducts", typeof(H.AdminProductsPage));
        Routing.RegisterRoute("adminproductedit", typeof(H.AdminProductEditPage));
        Routing.RegisterRoute("adminproductprices", typeof(H.AdminProductPricesPage));
        Routing.RegisterRoute("adminproductpriceedit", typeof(H.AdminProductPriceEditPage));
        Routing.RegisterRoute("adminmandatoryskus", typeof(H.AdminMandatorySkusPage));
        Routing.RegisterRoute("adminoffers", typeof(H.AdminOffersPage));
        
        Routing.RegisterRoute("adminofferedit", typeof(H.AdminOfferEditPage));
Routing.RegisterRoute("adminmandatoryskuedit", typeof(H.AdminMandatorySkuEditPage));
        Routing.RegisterRoute("shoporders", typeof(H.ShopOrdersPage));
        Routing.RegisterRoute("shoporderdetail", typeof(H.ShopOrderDetailPage));
        Routing.RegisterRoute("orderedit", typeof(H.OrderEditPage));
        Routing.RegisterRoute("deliveryplanner", typeof(H.DeliveryPlannerPage));
        Routing.RegisterRoute("orderreturn", typeof(H.OrderReturnPage));
        Routing.RegisterRoute("returnslist", typeof(H.ReturnsListPage));
        Routing.RegisterRoute("shoppayment", typeof(H.ShopPaymentPage));
        Routing.RegisterRoute("shopsettle", typeof(H.ShopSettlePage));
        Routing.RegisterRoute("collections", typeof(H.CollectionsPage));
        Routing.RegisterRoute("allorders", typeof(H.OrderBookPage));
        Routing.RegisterRoute("reports", typeof(H.ReportsHubPage));
        Routing.RegisterRoute("reportview", typeof(H.ReportViewPage));
        Routing.RegisterRoute("managehub", typeof(H.AdminHubPage));
        Routing.RegisterRoute("myprofile", typeof(H.ProfilePage));
    }

    protected override async void OnStart()
    {
        base.OnStart();
        if (_tampered)
        {
            return;
        }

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
            shell.Apply(user.Role, cached, user.FullName);
        }

        await Shell.Current.GoToAsync(AppShell.RootRouteFor(user.Role, cached));

        // Nav repaints once the fresh list arrives, and only if it changed.
        _ = RefreshEntitlementsAsync(user.Role);
        _ = WarmAsync();
        _ = _tracking.StartAsync();
    }

    // A 401 anywhere reaches here. Without this the user would be left
    // staring at a page that only fails when used.
    private async void OnSessionExpired(object? sender, EventArgs e)
    {
        await _expiryGate.WaitAsync();
        try
        {
            // A background poll and the tab that started it can both report it.
            if (!await _auth.IsAuthenticatedAsync())
            {
                return;
            }
            await _tracking.StopAsync();
            _reference.Invalidate();
            await _auth.ClearAsync();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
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
        var before = new HashSet<string>(_features.Current);
        var after = await _features.RefreshAsync();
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
            await Shell.Current.GoToAsync(AppShell.RootRouteFor(role, after));
        });
    }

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
        _reference.Invalidate();
        _ = _tracking.StartAsync();
        _ = _tracking.RecordOnceAsync();
    }

    private async Task WarmAsync()
    {
        try
        {
            await _reference.GetAsync(IReferenceData.Fresh);
        }
        catch (FieldOfflineException)
        {
            // No connection at launch is the normal case here.
        }
    }
}
