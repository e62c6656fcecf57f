/*
 * Builds the new-shop page and binds its XAML to the supplied view model.
 */
namespace SalesPortal.MAUI.Pages;

public partial class NewShopPage : ContentPage
{
    public NewShopPage(SalesPortal.MAUI.ViewModels.NewShopViewModel vm)
    {
        InitializeComponent();
        // The page's bindings resolve against this view model.
        BindingContext = vm;
    }
}
