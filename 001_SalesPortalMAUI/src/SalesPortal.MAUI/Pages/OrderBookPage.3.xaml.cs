/*
 * Builds the order book page and binds it to an injected admin staff view model.
 */
using SalesPortal.MAUI.ViewModels;
using SalesPortal.MAUI.Views;

namespace SalesPortal.MAUI.Pages;

public partial class OrderBookPage : ContentPage
{
    public OrderBookPage(AdminStaffViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        // Attach runs last, after the XAML content and binding context are in place.
        AppDynamicStyles.Attach(this);
    }
}
