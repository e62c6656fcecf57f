/*
 * Each time the page appears, it runs the shop order detail load command on its
 * AdminStaffViewModel binding context.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ShopOrderDetailPage : ContentPage
{
    public ShopOrderDetailPage() { InitializeComponent(); }
    /// <summary>
    /// BindingContext must already be an AdminStaffViewModel; otherwise the cast throws.
    /// </summary>
    protected override void OnAppearing() { base.OnAppearing(); ((AdminStaffViewModel)BindingContext).LoadShopOrderDetailCommand.Execute(null); }
}
