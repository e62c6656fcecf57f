using CommunityToolkit.Maui;
using Microsoft.Extensions.Logging;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Pages;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        MapTileReferer.Register();

        builder.Services.AddSingleton<IApiService>(_ => new ApiService(AppConfig.ApiBaseUrl));
        builder.Services.AddSingleton<IAuthStateService, AuthStateService>();
        builder.Services.AddSingleton<IFeatureStateService, FeatureStateService>();
        builder.Services.AddSingleton<IReferenceData, ReferenceData>();
        builder.Services.AddSingleton<ICaptureSender, CaptureSender>();
        builder.Services.AddSingleton<IOrderCaptureService, OrderCaptureService>();
        builder.Services.AddSingleton<IShopCaptureService, ShopCaptureService>();
        builder.Services.AddSingleton<IDeliveryCaptureService, DeliveryCaptureService>();
        builder.Services.AddSingleton<IUpiQrService, UpiQrService>();
        builder.Services.AddSingleton<IThemeService, ThemeService>();
        builder.Services.AddSingleton<IBackgroundLocationController, BackgroundLocationController>();
        builder.Services.AddSingleton<ILocationTrackingService, LocationTrackingService>();

        // ViewModels (transient — one per page instance)
        builder.Services.AddTransient<LoginViewModel>();
        builder.Services.AddTransient<ForgotPasswordViewModel>();
        builder.Services.AddTransient<DashboardViewModel>();
        builder.Services.AddTransient<QuotesViewModel>();
        builder.Services.AddTransient<QuoteDetailViewModel>();
        builder.Services.AddTransient<CreateQuoteViewModel>();
        builder.Services.AddTransient<FollowUpsViewModel>();
        builder.Services.AddTransient<ClientsViewModel>();
        builder.Services.AddTransient<ProfileViewModel>();
        builder.Services.AddTransient<TodayRouteViewModel>();
        builder.Services.AddTransient<FieldShopsViewModel>();
        builder.Services.AddTransient<OrderEntryViewModel>();
        builder.Services.AddTransient<NewShopViewModel>();
        builder.Services.AddTransient<DeliveriesViewModel>();
        builder.Services.AddTransient<DeliveryDetailViewModel>();
        builder.Services.AddTransient<DeliveredDropViewModel>();
        builder.Services.AddTransient<ManagerBoardViewModel>();
        builder.Services.AddTransient<ShopPaymentViewModel>();
        builder.Services.AddTransient<ShopSettleViewModel>();
        builder.Services.AddTransient<CollectionsViewModel>();
        builder.Services.AddTransient<ManagerApprovalsViewModel>();
        builder.Services.AddTransient<ManagerOutstandingViewModel>();
        builder.Services.AddTransient<AdminShopsViewModel>();
        builder.Services.AddTransient<AdminShopEditViewModel>();
        builder.Services.AddTransient<AdminHubViewModel>();
        builder.Services.AddTransient<AdminStaffViewModel>();
        builder.Services.AddTransient<AdminStaffEditViewModel>();
        builder.Services.AddTransient<AdminRoutesViewModel>();
        builder.Services.AddTransient<AdminRouteEditViewModel>();
        builder.Services.AddTransient<AdminRouteShopsViewModel>();
        builder.Services.AddTransient<AdminRolePermissionsViewModel>();
        builder.Services.AddTransient<AdminFieldSettingsViewModel>();
        builder.Services.AddTransient<AdminTrackingViewModel>();
        builder.Services.AddTransient<AdminActivityViewModel>();
        builder.Services.AddTransient<AdminStaffActivityViewModel>();
        builder.Services.AddTransient<AdminStaffTrailViewModel>();
        builder.Services.AddTransient<LiveStaffMapViewModel>();
        builder.Services.AddTransient<DayCheckInViewModel>();
        builder.Services.AddTransient<ShopDetailViewModel>();
        builder.Services.AddTransient<AdminUserPermissionsViewModel>();
        builder.Services.AddTransient<AdminVehiclesViewModel>();
        builder.Services.AddTransient<AdminVehicleEditViewModel>();
        builder.Services.AddTransient<AdminStockViewModel>();
        builder.Services.AddTransient<AdminStockItemViewModel>();
        builder.Services.AddTransient<AdminStockEntryViewModel>();
        builder.Services.AddTransient<AdminAttendanceViewModel>();
        builder.Services.AddTransient<AdminAttendanceMonthViewModel>();
        builder.Services.AddTransient<AdminAttendanceStaffViewModel>();
        builder.Services.AddTransient<AdminAttendanceStaffEditViewModel>();
        builder.Services.AddTransient<AdminAttendanceSettingsViewModel>();
        builder.Services.AddTransient<MyAttendanceViewModel>();
        builder.Services.AddTransient<AdminReturnReasonsViewModel>();
        builder.Services.AddTransient<AdminReturnReasonEditViewModel>();
        builder.Services.AddTransient<AdminProductsViewModel>();
        builder.Services.AddTransient<AdminProductEditViewModel>();
        builder.Services.AddTransient<AdminProductPricesViewModel>();
        builder.Services.AddTransient<AdminProductPriceEditViewModel>();
        builder.Services.AddTransient<AdminMandatorySkusViewModel>();
        builder.Services.AddTransient<AdminOffersViewModel>();
        builder.Services.AddTransient<AdminOfferEditViewModel>();
        builder.Services.AddTransient<AdminMandatorySkuEditViewModel>();
        builder.Services.AddTransient<ShopOrdersViewModel>();
        builder.Services.AddTransient<ShopOrderDetailViewModel>();
        builder.Services.AddTransient<OrderEditViewModel>();
        builder.Services.AddTransient<DeliveryPlannerViewModel>();
        builder.Services.AddTransient<OrderReturnViewModel>();
        builder.Services.AddTransient<ReturnsListViewModel>();
        builder.Services.AddTransient<ReportsHubViewModel>();
        builder.Services.AddTransient<ReportViewModel>();
        builder.Services.AddTransient<OrderBookViewModel>();
        builder.Services.AddTransient<FieldMapViewModel>();

        // Pages
        builder.Services.AddTransient<LoginPage>();
        builder.Services.AddTransient<ForgotPasswordPage>();
        builder.Services.AddTransient<DashboardPage>();
        builder.Services.AddTransient<QuotesPage>();
        builder.Services.AddTransient<QuoteDetailPage>();
        builder.Services.AddTransient<CreateQuotePage>();
        builder.Services.AddTransient<FollowUpsPage>();
        builder.Services.AddTransient<ClientsPage>();
        builder.Services.AddTransient<ProfilePage>();
        builder.Services.AddTransient<TodayRoutePage>();
        builder.Services.AddTransient<FieldShopsPage>();
        builder.Services.AddTransient<OrderEntryPage>();
        builder.Services.AddTransient<NewShopPage>();
        builder.Services.AddTransient<DeliveriesPage>();
        builder.Services.AddTransient<FieldMapPage>();
        builder.Services.AddTransient<DeliveryDetailPage>();
        builder.Services.AddTransient<DeliveredDropPage>();
        builder.Services.AddTransient<ManagerBoardPage>();
        builder.Services.AddTransient<AdminShopsPage>();
        builder.Services.AddTransient<AdminShopEditPage>();
        builder.Services.AddTransient<AdminHubPage>();
        builder.Services.AddTransient<AdminStaffPage>();
        builder.Services.AddTransient<AdminStaffEditPage>();
        builder.Services.AddTransient<AdminRolePermissionsPage>();
        builder.Services.AddTransient<AdminFieldSettingsPage>();
        builder.Services.AddTransient<AdminTrackingPage>();
        builder.Services.AddTransient<AdminActivityPage>();
        builder.Services.AddTransient<AdminStaffActivityPage>();
        builder.Services.AddTransient<AdminStaffTrailPage>();
        builder.Services.AddTransient<LiveStaffMapPage>();
        builder.Services.AddTransient<ShopDetailPage>();
        builder.Services.AddTransient<AdminUserPermissionsPage>();
        builder.Services.AddTransient<AdminRoutesPage>();
        builder.Services.AddTransient<AdminRouteEditPage>();
        builder.Services.AddTransient<AdminRouteShopsPage>();
        builder.Services.AddTransient<AdminVehiclesPage>();
        builder.Services.AddTransient<AdminVehicleEditPage>();
        builder.Services.AddTransient<AdminStockPage>();
        builder.Services.AddTransient<AdminStockItemPage>();
        builder.Services.AddTransient<AdminStockEntryPage>();
        builder.Services.AddTransient<AdminAttendancePage>();
        builder.Services.AddTransient<AdminAttendanceMonthPage>();
        builder.Services.AddTransient<AdminAttendanceStaffPage>();
        builder.Services.AddTransient<AdminAttendanceStaffEditPage>();
        builder.Services.AddTransient<AdminAttendanceSettingsPage>();
        builder.Services.AddTransient<MyAttendancePage>();
        builder.Services.AddTransient<AdminReturnReasonsPage>();
        builder.Services.AddTransient<AdminReturnReasonEditPage>();
        builder.Services.AddTransient<AdminProductsPage>();
        builder.Services.AddTransient<AdminProductEditPage>();
        builder.Services.AddTransient<AdminProductPricesPage>();
        builder.Services.AddTransient<AdminProductPriceEditPage>();
        builder.Services.AddTransient<AdminMandatorySkusPage>();
        builder.Services.AddTransient<AdminOffersPage>();
        builder.Services.AddTransient<AdminOfferEditPage>();
        builder.Services.AddTransient<AdminMandatorySkuEditPage>();
        builder.Services.AddTransient<ShopOrdersPage>();
        builder.Services.AddTransient<ShopOrderDetailPage>();
        builder.Services.AddTransient<OrderEditPage>();
        builder.Services.AddTransient<DeliveryPlannerPage>();
        builder.Services.AddTransient<ShopPaymentPage>();
        builder.Services.AddTransient<ShopSettlePage>();
        builder.Services.AddTransient<CollectionsPage>();
        builder.Services.AddTransient<OrderReturnPage>();
        builder.Services.AddTransient<ReturnsListPage>();
        builder.Services.AddTransient<ReportsHubPage>();
        builder.Services.AddTransient<ReportViewPage>();
        builder.Services.AddTransient<ManagerApprovalsPage>();
        builder.Services.AddTransient<ManagerOutstandingPage>();
        builder.Services.AddTransient<OrderBookPage>();

#if DEBUG
        builder.Logging.AddDebug();
#endif

        return builder.Build();
    }
}
