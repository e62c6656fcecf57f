using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminRouteShopsPage : ContentPage
{
    public AdminRouteShopsPage(AdminRouteShopsViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
