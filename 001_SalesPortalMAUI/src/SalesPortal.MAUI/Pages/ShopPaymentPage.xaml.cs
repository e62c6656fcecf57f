/*
 * Builds the page's XAML layout, then binds it to the injected view model.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ShopPaymentPage : ContentPage
{
    public ShopPaymentPage(ShopPaymentViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
